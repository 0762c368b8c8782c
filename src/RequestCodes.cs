namespace JalreTor
{
    // Request codes of the PIN or fingerprint requests that newSettingsOptionsActivity starts.
    public enum RequestCodes
    {
        FETCH_ACCTNO = 5,
        FETCH_ACCTNAME = 6,
        BLOCK_DEBIT_ON_ACCOUNT = 9
    }
}
