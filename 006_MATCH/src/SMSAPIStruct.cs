/*
 * Sends SMS over HTTP. ATOMSMSGateway builds a request URL, reads the response body into a
 * per-call file log and reports the outcome as an SMSGatewayResponse instead of throwing.
 * SMSSender holds one ISMSGateway and forwards either a single send or every selected row of a
 * DataTable to it. Init must be called before any send that relies on the provider template,
 * because the fields it sets are substituted into that template.
 */
using System;
using System.Data;
using System.IO;
using CalbeRio;
using MATCH.Logger;
using System.Web;
using System.Net;
using System.ComponentModel.Design;

//----------------SMSAPIGateway
public class ATOMSMSGateway : ISMSGateway
{
    #region vars
    /// <summary>
    /// Set only by Init. The password is substituted into the request URL as plain text.
    /// </summary>
    private string ms_username;
    private string ms_password;
    private string ms_sendername;
    private string ms_Provider;
    #endregion

    #region ISMSGateway Members

    public void Init(string userName, string password, string senderName, string provider)
    {
        ms_username = userName;
        ms_password = password;
        ms_sendername = senderName;
        ms_Provider = provider;
    }

    public string Username
    {
        get { return ms_username; }
    }

    public string SenderName
    {
        get { return ms_sendername; }
        set { ms_sendername = value; }
    }

    public SMSGatewayResponse SendSMS(string toNumber, string message, string sLogPath, string sCompleteURL)
    {
        // A new FileLogger is created on each call, writing to the caller's log path.
        MATCH.Logger.ILogger Logger = new MATCH.Logger.FileLogger(sLogPath);
        try
        {
            string smsUrl = string.Empty;

            // A complete URL is requested as given; otherwise the provider template is filled.
            smsUrl = string.IsNullOrEmpty(sCompleteURL) ? ms_Provider : sCompleteURL;
            if (string.IsNullOrEmpty(sCompleteURL))
            {
                // Example: template "u=<#UserName#>&msg=<#Message#>" with user "demo" and message
                // "Hi there" becomes "u=demo&msg=Hi+there". Only the message is URL-encoded, and a
                // null field removes its placeholder. A null template throws here and ends in the
                // failure result.
                smsUrl = smsUrl.Replace("<#UserName#>", ms_username);
                smsUrl = smsUrl.Replace("<#SenderName#>", ms_sendername);
                smsUrl = smsUrl.Replace("<#Password#>", ms_password);
                smsUrl = smsUrl.Replace("<#Message#>", WebUtility.UrlEncode(message));
                smsUrl = smsUrl.Replace("<#MobileNumber#>", toNumber);
            }
            // GetResponse throws for error HTTP statuses, which lands in the catch. The body
            // itself is never inspected, so any response that returns normally is reported as
            // success.
            HttpWebRequest smsForm = (HttpWebRequest)System.Net.WebRequest.Create(smsUrl); //Get web request to client
            string readSREnd;
            using (WebResponse smsResponse = smsForm.GetResponse())
            using (StreamReader smsReader = new StreamReader(smsResponse.GetResponseStream()))
                readSREnd = smsReader.ReadToEnd();
            Logger.Write(@"Response : " + readSREnd);
            return (new SMSGatewayResponse()
            {
                Description = "SMS Sent Successfully",
                Success = true,
                Code = 0                
            });
        }
        catch (Exception exp)
        {
            Logger.Write(@" Exception Message : " + exp.Message);
            // Every failure, whether URL building, request or read, gets Code 50000 and the
            // exception text after "Failed.".
            return (new SMSGatewayResponse()
            {
                Description = string.Format("Failed.{0}", exp.Message),
                Success = false,
                Code = 50000                
            });
        }
    }
    #endregion
}
public interface ISMSGateway
{
    string Username { get; }
    /// <summary>
    /// Gets or sets the name of the sender.
    /// </summary>
    /// <value>The name of the sender.</value>
    string SenderName { get; set; }
    /// <summary>
    /// Sends the SMS.
    /// </summary>
    /// <param name="toNumber">To number.</param>
    /// <param name="message">The message.</param>
    /// <returns></returns>
    SMSGatewayResponse SendSMS(string toNumber, string message, string sLogPath, string sCompleteURL);

    /// <summary>
    /// Inits the specified SMS gateway parameter.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="password">The password.</param>
    /// <param name="senderName">Name of the sender.</param>
    /// <param name="provider">The provider.</param>
    void Init(string userName, string password, string senderName, string provider);
}
//----------------SMSAPIGateway--------

//--------------SMSSender--
public class SMSSender
{
    #region Constructors and Destructors
    /// <summary>
    /// Initializes a new instance of the <see cref="SMSSender"/> class.
    /// </summary>
    /// <param name="typeName">Name of the type.</param>
    /// <param name="assemblyName">Name of the assembly.</param>
    public SMSSender(string typeName, string assemblyName)
    {
        gateway = new ATOMSMSGateway();
    }

    /// <summary>
    /// Accepts any gateway. A null gateway fails only when a send is attempted.
    /// </summary>
    public SMSSender(ISMSGateway gateway)
    {
        this.gateway = gateway;
    }
    #endregion

    #region Properties
    public ISMSGateway Gateway
    {
        get { return gateway; }
    }
    #endregion

    #region Methods
    ISMSGateway gateway = null;

    public SMSGatewayResponse SendSMS(string toNumber, string message, string sLogPath, string sCompleteURL)
    {
        return Gateway.SendSMS(toNumber, message, sLogPath, sCompleteURL);
    }

    public void SendSMS(System.Data.DataTable dtSMS, string colMobileNumberName, string colMessageName, string colStatusName, string sLogPath, string sCompleteURL)
    {
        SMSGatewayResponse retCode;
        // Column 0 acts as a selection flag: a row whose first value reads "false" in any case is
        // skipped, while DBNull or empty counts as selected. Each selected row gets a status
        // written back into colStatusName, either a missing-number note or the gateway
        // Description.
        for (int i = 0; i <= dtSMS.Rows.Count - 1; i++)
        {
            if (dtSMS.Rows[i][0].ToString().ToUpper() != "FALSE")
            {
                string mobileNo = dtSMS.Rows[i][colMobileNumberName].ToString();
                if (string.IsNullOrEmpty(mobileNo))
                {
                    dtSMS.Rows[i][colStatusName] = "Mobile number not set.";
                    continue;
                }
                retCode = Gateway.SendSMS(mobileNo, dtSMS.Rows[i][colMessageName].ToString(), sLogPath, sCompleteURL);
                dtSMS.Rows[i][colStatusName] = retCode.Description;
            }
        }
    }
    #endregion
}

/// <summary>
/// ATOMSMSGateway sets Code 0 with Success true, or Code 50000 with Success false.
/// </summary>
public struct SMSGatewayResponse
{
    public int Code;
    public bool Success;
    public string Description;
}

//--------------SMSSender
