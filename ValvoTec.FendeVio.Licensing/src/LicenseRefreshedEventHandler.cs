namespace ValvoTec.FendeVio.Licensing
{
    /// <summary>
    /// Raised after every refresh attempt; listeners read LastError and the saved token.
    /// </summary>
    public delegate void LicenseRefreshedEventHandler();
}
