namespace JalviVo
{
    public static class Constants
    {
        /// <summary>
        /// Joins property names into a binding path, e.g. "TestDate.LocalDateTime".
        /// </summary>
        public const string BindingPathDelimiter = ".";
    }
}
