/// <summary>
/// The data of an invoice verification response: the invoice the server opened for the purchase (its id is
/// what VerificationService.CommitInvoice commits) and the invoice's state.
/// </summary>
public class VerifyResponseData : IConfigSerializable<VerifyResponseData>
{
    public long invoice_id = -1;
    public string product_id;
    public string state;

    public VerifyResponseData Deserialize(Config configSource)
    {
        if (configSource == null)
            return this;

        var invoiceId = configSource.GetParameterAsString("invoice_id");
        invoice_id = string.IsNullOrEmpty(invoiceId) ? -1 : long.Parse(invoiceId);
        product_id = configSource.GetParameterAsString("product_id");
        state = configSource.GetParameterAsString("state");

        return this;
    }

    public Config Serialize(Config configTarget = null)
    {
        if (configTarget == null)
            configTarget = new Config();

        configTarget.SetParameterAsString("invoice_id", invoice_id.ToString());
        configTarget.SetParameterAsString("product_id", product_id);
        configTarget.SetParameterAsString("state", state);

        return configTarget;
    }
}
