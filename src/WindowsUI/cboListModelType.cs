namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// ใช้แสดงผลใน ComboBox ใน Configuration ตอน Regis Device
    /// </summary>

    public class cboListModelType
    {
        /// <summary>
        /// A plain data holder. The byte ID limits values to 0–255.
        /// </summary>
        public byte ID { get; set; }
        public string Name { get; set; }
        public bool Enable { get; set; }
    }

}
