namespace WCDatabase.DataModels.DbInfo
{
    /// <summary>
    /// The mail server settings, kept encrypted in DbInfo "db_smtp_configuration". Nothing in the
    /// code reads or sets its values yet.
    /// </summary>
    public class SMTPConfigure
    {
    }
}
