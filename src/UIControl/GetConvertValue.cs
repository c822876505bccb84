namespace ZalmeFen.Controls.UIControl
{
    /// <summary>
    /// 坐标换算委托
    /// </summary>
    public delegate double GetConvertValue(double value);
}
