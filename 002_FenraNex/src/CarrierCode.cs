namespace FenraNex
{
    /// <summary>Shipping carrier of a document's tracking number; the int value travels in texts.xml (-1 = none).</summary>
    public enum CarrierCode
    {
        None = -1,
        USPS,
        FedEx,
        UPS,
        DHLGlobalMail,
        DHL,
        CanadaPost
    }
}
