namespace FMOOD
{
    /* Initialisation result codes */
    public enum Result
    {
        /// <summary>
        /// OK is 0 and the only member, so a default Result is OK.
        /// </summary>
        OK
    }
}
