namespace com.hp.dfm.tpmwmi
{
    /// <summary>
    /// TPM firmware family a firmware update targets (or that a chip's current version belongs to).
    /// </summary>
    public enum enTARGET_VER { UNKNOWN, TPM12, TPM20 };
}
