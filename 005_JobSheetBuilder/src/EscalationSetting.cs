namespace JobSheetBuilder
{
    /// <summary>
    /// Class EscalationSetting.
    /// </summary>
    public class EscalationSetting
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the hexadecimal colour.
        /// </summary>
        /// <value>The hexadecimal colour.</value>
        public string HexColour { get; set; }
    }
}
