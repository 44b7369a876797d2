namespace Achievements
{
    /// <summary>	
    /// <para>Defines different notification types. Default for achievements without a constraint.</para>	
    /// </summary>	
    public enum DisplayMode
    {
        /// <summary>
        /// Notification is 0, so it is the default value.
        /// </summary>
        Notification = 0, /// <note>Notification will be displayed in various controller windows.</note> 
        None = 1, /// <note>Achievement will be invisible unless user is in the "Achievements Mode" and browses through them.</note> 
    }

    /// Defines how server should handle statistic update	
    public enum MergeOperator
    {
        Max = 0, /// Keep only maximum value
        Min = 1, /// Keep only minimum value
        Newest = 2, /// Use newest (in order of successful sync with cloud)
        Unknown = 3, /// Do not process
    }

    /// Defines access to statistics and related conditions	
    public enum Operator
    {
        /// <summary>
        /// Invalid is 0, so a default-initialised Operator compares nothing until set.
        /// </summary>
        Invalid = 0,
        Greater = 1, /// Achieved when (statistic > value)
        GreaterOrEquals = 2, /// Achieved when (statistic >= value)
        Equals = 3, /// Achieved when (statistic == value)
        LessOrEquals = 4, /// Achieved when (statistic <= value)
        Less = 5, /// Achieved when (statistic < value)
    }
}
