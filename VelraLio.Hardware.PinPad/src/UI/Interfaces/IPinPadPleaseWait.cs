namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
    interface IPinPadPleaseWait
    {
        //must set an 8 digit identifier
        string Id { get; set; }
        /// <summary>
        /// Set an 8-digit Id and call SetupForm before calling Show.
        /// </summary>
        void SetupForm(string message);
        void Show();
        void Close();
    }
}
