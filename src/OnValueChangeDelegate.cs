namespace Current
{
    /// <summary>
    /// Called by DayControl and MonthControl with the newly selected value.
    /// </summary>
    public delegate void OnValueChangeDelegate(int value);
}
