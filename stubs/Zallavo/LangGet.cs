// Stand-in for the UI framework's language lookup (ZallavoControl.Language.LangGet): the language
// files can't be had, so a message is its key, followed by the values passed with it.
namespace ZallavoControl.Language
{
    public static class LangGet
    {
        public static string GetMessage(string key, params object[] args)
        {
            return args.Length == 0 ? key : key + " " + string.Join(" ", args);
        }
    }
}
