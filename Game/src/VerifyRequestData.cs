/// <summary>
/// The body of an invoice verification request: the purchase to check, on which platform and in which store
/// (VerificationService.GetPlatform and GetStore name them).
/// </summary>
public class VerifyRequestData : IConfigSerializable<VerifyRequestData>
{
    public string platform;
    public string store;
    public string product_id;
    public string transaction_id;
    public string receipt;

    /// <summary>
    /// Fills this instance in place and returns it, so a call can be chained. A null source leaves
    /// every field as it was. Each field is read under the same key that Serialize writes, so a
    /// round trip keeps all five values.
    /// </summary>
    public VerifyRequestData Deserialize(Config configSource)
    {
        if (configSource == null)
            return this;

        platform = configSource.GetParameterAsString("platform");
        store = configSource.GetParameterAsString("store");
        product_id = configSource.GetParameterAsString("product_id");
        transaction_id = configSource.GetParameterAsString("transaction_id");
        receipt = configSource.GetParameterAsString("receipt");

        return this;
    }

    /// <summary>
    /// Writes into the Config passed in, or into a new one when none is passed, and returns it. An
    /// existing Config keeps its other parameters and gets these five keys set beside them.
    /// </summary>
    public Config Serialize(Config configTarget = null)
    {
        if (configTarget == null)
            configTarget = new Config();

        configTarget.SetParameterAsString("platform", platform);
        configTarget.SetParameterAsString("store", store);
        configTarget.SetParameterAsString("product_id", product_id);
        configTarget.SetParameterAsString("transaction_id", transaction_id);
        configTarget.SetParameterAsString("receipt", receipt);

        return configTarget;
    }
}
