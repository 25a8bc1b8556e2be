namespace MiveVik.WpfControls.ControlModels
{
    /// <summary>
    /// Checks a value; false refuses it, with msg telling why.
    /// </summary>
    public delegate bool DynamicControlValidationHandler(string value, ref string msg);

    /// <summary>
    /// Told of a changed value of the field under key; writes the value to keep into valid.
    /// </summary>
    public delegate void PropertyChangedHandler(string key, string value, ref string valid, int groupIndex, bool skipPreview);
}
