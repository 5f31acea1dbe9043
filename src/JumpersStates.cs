namespace Intel.SSR.DataBase.Mdb
{
    /// <summary>
    /// Class contain all possible states for a database jumper
    /// Currently only On and Off are possible 
    /// </summary>
    public sealed class JumpersStates
    {
        /// <summary>
        /// The state On is written as "IN" and Off as "OUT". Database files and comparisons use
        /// these strings, not "ON" or "OFF".
        /// </summary>
        public const string ON = "IN";
        public const string OFF = "OUT";
    }
}
