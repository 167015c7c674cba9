/*
 * Runs the SMS gateway and web download classes against LoopbackHttp. The SMS test fills a URL
 * template's <#…#> placeholders, then checks the single GET's decoded query and the log lines. The
 * download test checks Exists for a served and an unserved path before fetching a file.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using GatewayChannel;
using MATCH.Network;
using Xunit;

namespace MATCH.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void SmsGatewaySendsTheFilledUrlTemplate()
        {
            using (LoopbackHttp server = new LoopbackHttp(new Dictionary<string, string> { { "/send", "OK 1" } }))
            {
                string log = Path.Combine(TestFiles.NewFolder(), "sms.log");
                SMSAPIStructure sms = new SMSAPIStructure();
                sms.SMSType = "url";
                sms.SendSMS = "Y";
                sms.LogPath = log;
                sms.MobileNo = "9800000001";
                // The &, % and # must be escaped in the query for the message to arrive as one
                // intact text value; the decoded query below checks this.
                sms.Message = "Margin call: A&B 100% #1";
                sms.ProtectorUserId = "risk";
                sms.ProtectorPassword = "p@ss";
                sms.ProtectorGatewaySender = "MATCH";
                // The placeholders are filled from the user, password, sender, mobile and message
                // fields above.
                sms.ProtectorProvider = server.BaseUrl + "send?user=<#UserName#>&pwd=<#Password#>&from=<#SenderName#>&to=<#MobileNumber#>&text=<#Message#>";

                new SendSMSeBuzzProtector().SendSMS(sms, "N");

                // Assert.Single also proves exactly one request was sent.
                string request = Assert.Single(server.Requests);
                Assert.StartsWith("GET /send?", request);
                // Parsed by hand: System.Web's HttpUtility would swap Mono's configuration system for
                // the web one in this process.
                var query = request.Substring(request.IndexOf('?') + 1).Split('&').Select(p => p.Split('='))
                    .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                // '+' is turned into a space before unescaping, as form-style encoding may send
                // spaces that way.
                Assert.Equal("risk", query["user"]);
                Assert.Equal("9800000001", query["to"]);
                Assert.Equal("Margin call: A&B 100% #1", query["text"]);
                string logText = File.ReadAllText(log);
                // The log keeps the gateway's reply "OK 1" alongside the message sent.
                Assert.Contains("|Information|Response : OK 1", logText);
                Assert.Contains("|Margin call: A&B 100% #1", logText);
            }
        }

        [Fact]
        public void WebDownloadChecksAndFetchesOverHttp()
        {
            using (LoopbackHttp server = new LoopbackHttp(new Dictionary<string, string> { { "/span/nsccl.spn", "<spanFile/>" } }))
            {
                WebDownload download = new WebDownload("", "", "127.0.0.1", new System.Net.WebProxy());
                string target = Path.Combine(TestFiles.NewFolder(), "nsccl.spn");

                Assert.True(download.Exists(server.BaseUrl + "span/nsccl.spn"));
                // The unserved path gets a 404 from LoopbackHttp, which Exists reports as false.
                Assert.False(download.Exists(server.BaseUrl + "span/missing.spn"));
                download.Download(server.BaseUrl + "span/nsccl.spn", target);

                Assert.Equal("<spanFile/>", File.ReadAllText(target));
            }
        }
    }
}
