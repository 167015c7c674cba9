/*
 * Serves a stylesheet for one report held in session. The handler reads ReportId from the query
 * string and looks up the Report under the session key built from that id and the session id. It
 * then writes plain CSS: one class per named report style, one .cN class per visible column giving
 * alignment and pixel width, and one border rule chosen by the report's BorderStyle and the
 * RBStaticReportCSS app setting. A missing id or a missing report yields only a CSS comment, so
 * the response still parses as a stylesheet.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using MATCH.ReportBuilder.Engine;
using System.Configuration;

namespace MATCH.ReportBuilder.Web
{
    /// <summary>
    /// Read-only session state lets the handler read the report from session; it never writes to
    /// the session.
    /// </summary>
    public class CssBuilder : IHttpHandler, IReadOnlySessionState
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            string ReportId = String.Empty;

	    
            Report rpt;
            // The content type is set first so that even the comment-only responses below are
            // served as CSS.
            context.Response.ContentType = "text/css";

            if (!String.IsNullOrEmpty(context.Request.QueryString["ReportId"]))
            {
                ReportId = context.Request.QueryString["ReportId"];
                // The lookup key comes from BasePage.GetSessionKey, using the report id and this
                // session's id.
                string ReportSessionKey = UI.Pages.BasePage.GetSessionKey(ReportId, context.Session.SessionID);

                rpt = (Report) context.Session[ReportSessionKey];
                if (rpt == null)
                {
                    context.Response.Write("/*Report object not found in session */");
                    return;
                }

                //write style...
                List<string> lstStyleName = new List<string>(rpt.Styles.Keys);
                // Each style becomes a class named after Style.Name; the keys are copied into a
                // list first and each value is read back by key.
                foreach (string styleName in lstStyleName)
                {
                    writeStyleToCss(rpt.Styles[styleName],context.Response);                
                }

                Column col;
                // The class suffix is the column's position in the full Columns list, so hidden
                // and filter-only columns leave gaps: with column 1 hidden, rules are written for
                // .c0 and .c2 but not .c1.
                for(int i=0;i<rpt.Columns.Count;i++)
                {
                    col = rpt.Columns[i];
                    if (!(col.IsHidden || col.IsFilterOnly))
                    {
                        createColStyle(col,i,context.Response);
                    }                    
                }

                //Border style for cells
                string StaticReportCSS = ConfigurationManager.AppSettings["RBStaticReportCSS"];

                // Only the exact string "Y" selects the 2px #FFFFFF borders; a missing setting or
                // any other value falls to the 1px #A9A9A9 borders. A BorderStyle other than the
                // three listed writes no border rule in either branch.
                if (StaticReportCSS == "Y")
                {

                    if (rpt.BorderStyle == ReportBorderStyleEnum.AllBorders)
                    {
                        context.Response.Write("TABLE.gridData TD { border-bottom: 2px solid #FFFFFF; border-right: 2px solid #FFFFFF; padding: 1px 2px 1px 2px; }");
                    }
                    else if (rpt.BorderStyle == ReportBorderStyleEnum.HorizontalBorders)
                    {
                        context.Response.Write("TABLE.gridData TR.ORS TD,TR.ERS TD {border-bottom: solid 2px #FFFFFF; padding: 1px 2px 1px 2px;}");
                    }
                    else if (rpt.BorderStyle == ReportBorderStyleEnum.VerticalBorders)
                    {
                        context.Response.Write("TABLE.gridData TR.ERS TD,TR.ORS TD {border-right: solid 2px #FFFFFF; padding: 1px 2px 1px 2px;}");
                    }
                }
                else
                {

                    if (rpt.BorderStyle == ReportBorderStyleEnum.AllBorders)
                    {
                        context.Response.Write(
                                               "TABLE.gridData TD { border-bottom: 1px solid #A9A9A9; border-right: 1px solid #A9A9A9; padding: 1px 2px 1px 2px;}");
                    }
                    else if (rpt.BorderStyle == ReportBorderStyleEnum.HorizontalBorders)
                    {
                        context.Response.Write(
                            "TABLE.gridData TR.ORS TD,TR.ERS TD {border-bottom: solid 1px #A9A9A9; padding: 1px 2px 1px 2px;}");
                    }
                    else if (rpt.BorderStyle == ReportBorderStyleEnum.VerticalBorders)
                    {
                        context.Response.Write(
                            "TABLE.gridData TR.ERS TD,TR.ORS TD {border-right: solid 1px #A9A9A9; padding: 1px 2px 1px 2px;}");
                    }    
                }

            }
            else
            {
                // Reached when ReportId is missing or empty; the comment keeps the response a
                // valid, empty stylesheet.
                context.Response.Write("/* Invalid ReportId passed in querystring */");
            }

        }

        /// <summary>
        /// Builds a six-digit hex colour by formatting each channel as uppercase hex and padding it
        /// to two digits. For example, R=10, G=255, B=0 gives "0A", "FF" and "00" and returns
        /// "#0AFF00". Alpha is ignored.
        /// </summary>
        private string toCssColorCode(System.Drawing.Color c)
        {
            string r = String.Format("{0:X}", c.R);
            string g = String.Format("{0:X}", c.G);
            string b = String.Format("{0:X}", c.B);

            r = r.Length == 1 ? "0" + r : r;
            g = g.Length == 1 ? "0" + g : g;
            b = b.Length == 1 ? "0" + b : b;
            return "#" + r + g + b;
        }

        /// <summary>
        /// Writes one rule per visible column; for example, index 3, Far alignment and width 0 give
        /// ".c3{text-align:right;width:100px}". A width of zero or less is replaced by 100px.
        /// </summary>
        private void createColStyle(Column col, int Index, HttpResponse outResponse)
        {
            outResponse.Write(".c" + Index.ToString());
            outResponse.Write("{");
            outResponse.Write("text-align:"+getCssAlignValue(col.Alignment)+";");
            int w = col.Width;
            if (w <= 0)
            {
                w = 100;
            }
            outResponse.Write("width:"+w.ToString()+"px");
            outResponse.Write("}\r\n");
        }

        /// <summary>
        /// Maps StringAlignment to CSS text-align: Near to left, Center to center, Far to right.
        /// </summary>
        private string getCssAlignValue(StringAlignment Align)
        {
            if (Align == StringAlignment.Center)
            {
                return "center";
            }
            else if (Align == StringAlignment.Far)
            {
                return "right";
            }
            else if (Align == StringAlignment.Near)
            {
                return "left";
            }
            else
            {
                // Any alignment outside the three handled values maps to inherit.
                return "inherit";
            }     
        }

        /// <summary>
        /// Writes one class from a report Style: background from BackColor1, text colour from
        /// ForeColor, font size in points and font family. Bold, italic and underline declarations
        /// are added only when the font has them.
        /// </summary>
        private void writeStyleToCss(Style Style, HttpResponse outResponse)
        {
            outResponse.Write("."+Style.Name);
            outResponse.Write("{");
            outResponse.Write("background-color:"+toCssColorCode(Style.BackColor1)+";");
            outResponse.Write("color:"+toCssColorCode(Style.ForeColor)+";");
            outResponse.Write("font-size:"+Style.Font.SizeInPoints.ToString()+"pt;");
            outResponse.Write("font-family:"+Style.Font.Name+";");
            if (Style.Font.Bold)
            {
                outResponse.Write("font-weight:bold;");
            }
            if (Style.Font.Italic)
            {
                outResponse.Write("font-style:italic;");
            }
            if (Style.Font.Underline)
            {
                outResponse.Write("text-decoration:underline;");
            }
            
    
            outResponse.Write("}\r\n");
        }
        /// <summary>
        /// False makes ASP.NET create a new handler for each request instead of reusing this
        /// instance.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
