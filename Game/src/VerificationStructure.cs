using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BestHTTP;
using UnityEngine;

/// <summary>
/// One entry of a reply's errors list. The data field keeps the nested data node as JSON text, so
/// VerifyInvoice can parse the first error's data into VerifyErrorData.
/// </summary>
public class VerificationError : IConfigSerializable<VerificationError>
{
    public string code;
    public string message;
    public string data;

    public VerificationError Deserialize(Config configSource)
    {
        // A null source leaves the fields unchanged and returns the same instance, so chained
        // Deserialize calls still produce an object.
        if (configSource == null)
            return this;
    
        code = configSource.GetParameterAsString("code");
        message = configSource.GetParameterAsString("message");
        data = configSource.GetParameterAsConfig("data").ToJson();
        
        return this;
    }

    public Config Serialize(Config configTarget = null)
    {
        if (configTarget == null)
            configTarget = new Config();

        configTarget.SetParameterAsString("code", code);
        configTarget.SetParameterAsString("message", message);
        // Null or empty data is written as "{}", so Config.Create always receives an object
        // literal.
        configTarget.SetParameterAsConfig("data", Config.Create(string.IsNullOrEmpty(data) ? "{}" : data));
        
        return configTarget;
    }
}

/// <summary>
/// request_error is what the coroutines pass when the HTTP request itself fails. Otherwise they
/// pass through the status field of the parsed reply as it is.
/// </summary>
public static class ResponseStatus
{
    public static string invoice_id_not_specified = "invoice_id_not_specified";
    public static string invoice_id_wrong_format = "invoice_id_wrong_format";
    public static string no_invoice_found = "no_invoice_found";
    public static string invoice_has_wrong_state = "invoice_has_wrong_state";
    public static string request_error = "request_error";
    public static string request_ok = "request_ok";
}

//ios, android, osx
public static class PlatformType
{
    public static string ios = "ios";
    public static string osx = "osx";
    public static string android = "android";
    public static string test_platform = "test_platform";
}

//amazon_app_store, apple_app_store, google_play, test_store
public static class StoreType
{
    public static string amazon_app_store = "amazon_app_store";
    public static string apple_app_store = "apple_app_store";
    public static string google_play = "google_play";
    public static string test_store = "test_store";
}

public static class VerificationService
{
    public static string VERIFY_URL = "/verify?";
    public static string COMMIT_URL = "/commit?";
    public static string SERVER_URL = "http://invoices.example/runes-invoice-verificator";
    /// <summary>
    /// Shared by GetHeaders to sign requests and by VerifyResponse to check replies.
    /// </summary>
    public static HMAC H_MAC = new HMACSHA1(Encoding.ASCII.GetBytes("YOUR_HMAC_KEY"));

    /// <summary>
    /// Sends a GET to the verify endpoint without the query tail or signature headers, and only
    /// logs the reply text.
    /// </summary>
    public static IEnumerator Ping()
    {
        var uri = WWW.UnEscapeURL(SERVER_URL + VERIFY_URL);
        
        Debug.Log("URI_" +  uri);
        
        var request = new WWW(uri);
        
        yield return request;
        
        Debug.Log("TEXT_" + request.text);
    }

    /// <summary>
    /// The callback receives the parsed data, the first error's details or null, and the status. On
    /// a transport error, data and error are both null and the status is request_error.
    /// </summary>
    public static IEnumerator VerifyInvoice(Action<VerifyResponseData, VerifyErrorData, string> response, VerifyRequestData verifyRequestData)
    {
        string uri = WWW.UnEscapeURL(SERVER_URL + VERIFY_URL + GetTail());
        string data = verifyRequestData.Serialize().ToJson();
        // The session id passed is empty, so the signature covers the group, the sorted version
        // parameters and the JSON body.
        Dictionary<string, string> headers = GetHeaders("runes_invoice_verificator", string.Empty, data);
        // The body and its signature are both built from ASCII bytes of the same string, so the
        // signed bytes match the bytes sent.
        byte[] postData = Encoding.ASCII.GetBytes(data);

        string headersString = headers.Aggregate(string.Empty, (current, next) => current + "{ " + next.Key + ", " + next.Value + " }\n");
        
        Debug.Log("URI_" + uri);
        Debug.Log("HEADERS_" + headersString);
        Debug.Log("DATA_" + data);
        
        
        var request = new WWW(uri, postData, headers);

        yield return request;
        
        Debug.Log("TEXT_" + request.text);
        
        if (!string.IsNullOrEmpty(request.error))
        {
            response.Invoke(null, null, ResponseStatus.request_error);
        }
        else
        {
            var conf = Config.Create(request.text);
            Debug.Log("DATA_" + conf.GetParameterAsConfig("data").ToJson());
            
            VerifyResponseData data1 = new VerifyResponseData().Deserialize(conf.GetParameterAsConfig("data"));
            
            VerifyErrorData errorData = null;
            // Only the first error's data is turned into VerifyErrorData. All errors are logged.
            var errors = conf.GetParameterAsList<VerificationError>("errors");
            if(errors.Count > 0)
            {
                errorData = new VerifyErrorData().Deserialize(Config.Create(errors[0].data));
                errors.ForEach(i => Debug.Log("ERROR_" + i.message));
            }
            
            response.Invoke(data1, errorData, conf.GetParameterAsString("status"));
        }
        
        // Runs after the callback has already been invoked. Its result is only logged and does not
        // affect what the caller received.
        VerifyResponse(request.responseHeaders, request.text, headers["FENLEREN-Signature"]);
    }

    /// <summary>
    /// Posts {"invoice_id": id}, signed the same way as VerifyInvoice. The callback gets only the
    /// status string, and the reply signature is not checked.
    /// </summary>
    public static IEnumerator CommitInvoice(Action<string> response, int invoiceIdd)
    {
        string uri = WWW.UnEscapeURL(SERVER_URL + COMMIT_URL + GetTail());
        Config configData = new Config(new Hashtable {{"invoice_id", invoiceIdd}});
        string data = configData.ToJson();
        Dictionary<string, string> headers = GetHeaders("runes_invoice_verificator", string.Empty, data);
        byte[] postData = Encoding.ASCII.GetBytes(data);
        
        string headersString = headers.Aggregate(string.Empty, (current, next) => current + "{ " + next.Key + ", " + next.Value + " }\n");
        
        Debug.Log("URI_" + uri);
        Debug.Log("HEADERS_" + headersString);
        Debug.Log("DATA_" + data);
        
        var request = new WWW(uri, postData, headers);

        yield return request;
        
        if (!string.IsNullOrEmpty(request.error))
        {
            response.Invoke(ResponseStatus.request_error);
        }
        else
        {
            var conf = Config.Create(request.text);
            Debug.Log("DATA_" + conf.GetParameterAsConfig("data").ToJson());
            
            var errors = conf.GetParameterAsList<VerificationError>("errors");
            if(errors.Count > 0)
            {
                errors.ForEach(i => Debug.Log("ERROR_" + i.message));
            }
            
            response.Invoke(conf.GetParameterAsString("status"));
        }
    }

    /// <summary>
    /// Carries the same three parameters that GetHeaders signs, so the receiver can rebuild the
    /// signed string from the query.
    /// </summary>
    private static string GetTail()
    {
        return "api_version=" + "0.1" + "&client_version=" + GetClientVersion() + "&language=" + "ru";
    }

    /// <summary>
    /// Sorts the parameters by key (api_version, client_version, language) and joins each key with
    /// its value without separators, e.g. "api_version0.1client_version…languageru". It hashes
    /// group + sid + that string + body. Only the signature and group headers are returned, and the
    /// parameters travel in the query tail.
    /// </summary>
    private static Dictionary<string, string> GetHeaders(string group, string sid, string data)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>
        {
            {"api_version", "0.1"},
            {"client_version", GetClientVersion()},
            {"language", "ru"},
        };
        
        dict = dict.OrderBy(i => i.Key).ToDictionary(x => x.Key, x => x.Value);

        string dataU = dict.Aggregate(string.Empty, (current, next) => current + next.Key + next.Value);

        string summary = group + sid + dataU + data;
        
        var aD = Encoding.ASCII.GetBytes(summary);

        var hash = H_MAC.ComputeHash(aD);

        // BitConverter yields "AB-CD-…". Removing dashes and lowercasing gives 40 lowercase hex
        // characters for the 20-byte SHA-1 digest.
        var signature = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        
        return new Dictionary<string, string>
        {
            {"FENLEREN-Signature", signature},
            {"FENLEREN-Communication-Group", group},
        };
    }
    
    public static string GetClientVersion()
    {
        // Combines the device name and graphics API with a fixed suffix, so the value differs per
        // device. The query and the signature use the same call, so they agree.
        return SystemInfo.deviceName + "." + SystemInfo.graphicsDeviceType + "-0.3.4-234235432";
    }

    /// <summary>
    /// Expects the reply to be signed over group + sid + the request's signature + body. The group
    /// is read with the indexer, so a missing group header throws KeyNotFoundException. A missing
    /// sid or signature becomes null: null concatenates as empty text, and a null signature never
    /// equals the computed one.
    /// </summary>
    public static void VerifyResponse(Dictionary<string, string> headers, string body, string requestSignature)
    {
        string currentDict = headers.Aggregate(string.Empty, (current, next) => current + "{ " + next.Key + ", " + next.Value + " }\n");
        
        Debug.Log("RESPONSE_HEADERS_" + currentDict);
        
        string group = headers["FENLEREN-COMMUNICATION-GROUP"];
        
        string sD;
        headers.TryGetValue("FENLEREN-SID", out sD);

        string data2 = group + sD + requestSignature + body;

        Debug.Log("SUMMURY_" + data2);
        
        var sc = Encoding.ASCII.GetBytes(data2);
        
        var hash = H_MAC.ComputeHash(sc);

        var ds = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();

        string value;
        headers.TryGetValue("FENLEREN-SIGNATURE", out value);
        
        Debug.Log("CALCULATED_SIGN_" + ds);
        Debug.Log("RESPONSE_SIGN_" + value);
        
        if (string.Equals(value, ds))
        {
            Debug.Log("RESPONSE_SIGNATURE_VALID");
        }
        else
        {
            Debug.Log("RESPONSE_SIGNATURE_NOT_VALID");
        }
    }
    
    /// <summary>
    /// Apple platforms map to the Apple store. On Android, a product id containing "amazon" selects
    /// the Amazon store, e.g. "gems.amazon.1", and any other id selects Google Play. prodId is only
    /// read on Android, where null would throw. All other platforms map to test_store.
    /// </summary>
    public static string GetStore(RuntimePlatform platform, string prodId)
    {
        if (platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.OSXPlayer)
        {
            return StoreType.apple_app_store;
        }
        
        if (platform == RuntimePlatform.Android)
        {
            if (prodId.Contains("amazon"))
            {
                return StoreType.amazon_app_store;
            }

            return StoreType.google_play;
        }

        return StoreType.test_store;
    }
    
    /// <summary>
    /// Returns the same strings as Purchaser.GetPlatform for the same runtime, with test_platform
    /// for everything else.
    /// </summary>
    public static string GetPlatform(RuntimePlatform platform)
    {
        if (platform == RuntimePlatform.IPhonePlayer)
        {
            return PlatformType.ios;
        }
        
        if (platform == RuntimePlatform.Android)
        {
            return PlatformType.android;
        }
        
        if (platform == RuntimePlatform.OSXPlayer)
        {
            return PlatformType.osx;
        }

        return PlatformType.test_platform;
    }
}

public class VerifyErrorData : IConfigSerializable<VerifyErrorData>
{
    public long invoice_id;
    /// <summary>
    /// Created up front, so Deserialize fills an existing object and Serialize never reads a null
    /// error.
    /// </summary>
    public ErroData error = new ErroData();

    public VerifyErrorData Deserialize(Config configSource)
    {
        if(configSource == null)
            return this;

        var invoiceId = configSource.GetParameterAsString("invoice_id");
        // A missing or empty invoice_id becomes -1, e.g. "" gives -1 and "123" gives 123.
        // Non-numeric text makes long.Parse throw FormatException.
        invoice_id = string.IsNullOrEmpty(invoiceId) ? -1 : long.Parse(invoiceId);
        error.Deserialize(configSource.GetParameterAsConfig("error"));

        return this;
    }

    public Config Serialize(Config configTarget = null)
    {
        if(configTarget == null)
            configTarget = new Config();

        // Written back as text, so -1 serializes as "-1" rather than as an empty value.
        configTarget.SetParameterAsString("invoice_id", invoice_id.ToString());
        configTarget.SetParameterAsConfig("error", error.Serialize());
        
        return configTarget;
    }


    /// <summary>
    /// Same shape as VerificationError but with description in place of message. Empty data is
    /// written as "{}" for the same reason.
    /// </summary>
    public class ErroData : IConfigSerializable<ErroData>
    {
        public string code;
        public string description;
        public string data;
        
        public ErroData Deserialize(Config configSource)
        {
            if(configSource == null)
                return this;
        
            code = configSource.GetParameterAsString("code");
            description = configSource.GetParameterAsString("description");
            data = configSource.GetParameterAsConfig("data").ToJson();
            
            return this;
        }
    
        public Config Serialize(Config configTarget = null)
        {
            if (configTarget == null)
                configTarget = new Config();
    
            configTarget.SetParameterAsString("code", code);
            configTarget.SetParameterAsString("description", description);
            configTarget.SetParameterAsConfig("data", Config.Create(string.IsNullOrEmpty(data) ? "{}" : data));
            
            return configTarget;
        }
    }
}
