namespace FTM.Research
{
    /// <summary>
    /// Provides a struct defining the states a given Search Result Record may be in.
    /// </summary>
    public static class RecordStatus
    {
        /// <summary>
        /// The state of this record is unknown.
        /// </summary>
        /// <remarks>
        /// This is the default state.
        /// </remarks>
        public const int UNKNOWN = -1;

        /// <summary>
        /// This record currently has no state.
        /// </summary>
        public const int NONE = 0;

        /// <summary>
        /// This Record of no interest and has been ignored.
        /// </summary>
        public const int IGNORE = 2;

        /// <summary>
        /// This Record has been merged into the File.
        /// </summary>
        public const int MERGED = 8;        
    }    
}
