/*
 * Shows a bundled HTML page in a browser window and lets the page's script call back into the app.
 * LoadPage reads the page from the application's packed resources, inlines its local stylesheet
 * and script files, and navigates to the resulting string. JavascriptHandler is the page's
 * scripting object. It hands the page query variables, locale strings and window size as
 * JSON-parsed script objects, runs HTTP requests and reports the results by calling a named script
 * function, and handles clipboard, resizing, notifications and share-change signals. Callers set
 * QueryVariables and the size after construction, then show the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;
using WinForms = System.Windows.Forms;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace norvenor.DesktopApp.ServiceWrapper
{
	/// <summary>
	/// Interaction logic for WebBrowserWindow.xaml
	/// </summary>
	public partial class WebBrowserWindow : Window
	{
		/// <summary>
		/// Pack URI root of the resources compiled into the application; every page, stylesheet,
		/// script and locale path is appended to it.
		/// </summary>
		private string resourcePath = "pack://application:,,,/web-ui/dist/all/";

        public WebBrowserWindow(string file)
		{
			InitializeComponent();
		    // The browser control accepts only a COM-visible object here, which is why
		    // JavascriptHandler carries ComVisible.
		    webView.AllowDrop = false;
            webView.ObjectForScripting = new JavascriptHandler(this);
		    LoadPage(file);
            // The hex ARGB string is parsed with System.Drawing, and its components are copied
            // into a WPF colour for the title bar brush.
            System.Drawing.Color color = ColorTranslator.FromHtml("#FF25B7DA");
            this.titleBar.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            this.Topmost = true;
        }

        public void SetWindowSize(double w, double h)
        {
            // A Graphics for the desktop (handle zero) supplies the screen DPI. Each size is
            // scaled by 96/DPI and by zoomFactor, then truncated: a width of 387 at 120 DPI gives
            // 387*96/120*1.25 = 387, while at 96 DPI it gives 483.75, stored as 483.
            using (System.Drawing.Graphics gfxMain = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                double zoomFactor = 1.25f;
                this.Width = (int)((w * 96) / gfxMain.DpiX * zoomFactor);
                this.Height = (int)((h * 96) / gfxMain.DpiY * zoomFactor);
            }
        }

        public Dictionary<string, string> QueryVariables { get; set; }

        public void LoadPage(string file)
        {
            string html = GetResourceContent(file);

            // A missing page yields an empty string from GetResourceContent; inlining is then
            // skipped and that empty string is what gets navigated to.
            if (!string.IsNullOrEmpty(html))
            {
                html = InlineCss(html);
                html = InlineJavascript(html);
            }
            webView.NavigateToString(html);
        }

        private string InlineCss(string html)
        {
            // Matches every link tag, not only stylesheets, and replaces each with a style block
            // holding the file named in its href.
            Regex styleTag = new Regex(@"<link[^>]*>");
            MatchCollection mc = styleTag.Matches(html);
            return ReplaceMatchedWithContents(html, mc, @"^.+href=.([^""]+)..*$", "<style type =\"text/css\">", "</style>");
        }

        private string InlineJavascript(string html)
        {
            // Only empty script elements are matched; scripts with a body between the tags are
            // left as they are.
            Regex scriptTag = new Regex(@"<script[^>]*></script>");
            MatchCollection mc = scriptTag.Matches(html);
            return ReplaceMatchedWithContents(html, mc, @"^.+src=.([^""]+)..*$", "<script type=\"text/javascript\">", "</script>");
        }

        /// <summary>
        /// For each matched tag, pathPattern captures the quoted attribute value, for example
        /// app.js from &lt;script src="app.js"&gt;&lt;/script&gt;, and the tag is replaced by
        /// contentBefore, the file text and contentAfter. Paths starting with http stay external.
        /// String.Replace swaps every copy of an identical tag at once. A file that can't be read
        /// becomes an empty block, because GetResourceContent returns an empty string.
        /// </summary>
        private string ReplaceMatchedWithContents(string html, MatchCollection mc, string pathPattern, string contentBefore, string contentAfter)
        {
            if (mc.Count < 1)
                return html;

            Regex pathRegex = new Regex(pathPattern);
            foreach (Match m in mc)
            {
                string tag = m.ToString();
                string path = pathRegex.Replace(tag, "$1");
                if (!path.StartsWith("http"))
                {
                    try
                    {
                        // Any exception while building the replacement leaves that tag unchanged,
                        // and the loop goes on.
                        html = html.Replace(tag, contentBefore + "\n" + GetResourceContent(path) + "\n" + contentAfter + "\n");
                    }
                    catch
                    {
                    }
                }
            }
            return html;
        }

        /// <summary>
        /// Any failure to open or read the resource is swallowed and gives an empty string, which
        /// callers treat as missing.
        /// </summary>
        public string GetResourceContent(string path)
        {
            string result = "";
            Uri resourceUri = new Uri(resourcePath + path, UriKind.RelativeOrAbsolute);
            
            try
            {
                using (StreamReader sr = new StreamReader(Application.GetResourceStream(resourceUri).Stream, Encoding.UTF8))
                {
                    result = sr.ReadToEnd();
                }
            }
            catch
            {
            }
            return result;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    /// <summary>
    /// The page's script calls the public methods by these exact lower-case names.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class JavascriptHandler
    {
        private WebBrowserWindow wbWin;

        public JavascriptHandler(WebBrowserWindow w)
        {
            wbWin = w;
        }

        /// <summary>
        /// Returns null if QueryVariables was never set.
        /// </summary>
        public object getQueryVariables()
        {
            return ConvertToJsonObject(wbWin.QueryVariables);
        }

        public object getSystemLocale()
        {
            return AppResources.GetSystemLocale();
        }

        /// <summary>
        /// The locale string goes into the resource path as is; a missing file returns an empty
        /// string, not an object.
        /// </summary>
        public object loadLocalizedStrings(string locale)
        {
            string json = GetResourceContent("locales/" + locale + "/strings.json");
            if (!string.IsNullOrEmpty(json))
                return ConvertToJsonObject(json);

            return string.Empty;
        }

        public void closeWindow()
        {
            wbWin.Close();
        }

        public void log(string message)
        {
            Logger.GetLogger().Debug("WebUI: {0}", message);
        }

        /// <summary>
        /// Method names must match exactly: GET and DELETE send no body, and every other value,
        /// including a lowercase get or PUT, is sent as POST with data as its body.
        /// </summary>
        public void sendRequest(string method, string url, object data, string jsCallback)
        {
            switch (method)
            {
                case "GET":
                    sendRequest(System.Net.Http.HttpMethod.Get, url, null, jsCallback);
                    break;
                case "DELETE":
                    sendRequest(System.Net.Http.HttpMethod.Delete, url, null, jsCallback);
                    break;
                default:
                    sendRequest(System.Net.Http.HttpMethod.Post, url, data, jsCallback);
                    break;
            }
        }

        /// <summary>
        /// A new client is created and disposed for each request. Any status code, 404 included,
        /// reaches the callback as a normal response, since SendAsync does not throw for
        /// unsuccessful status codes; only exceptions while sending or reading reach the catch.
        /// </summary>
        private async void sendRequest(System.Net.Http.HttpMethod method, string url, object data, string jsCallback)
        {
            using (var handler = new System.Net.Http.HttpClientHandler())
            {
                using (var client = new System.Net.Http.HttpClient(handler))
                {
                    Logger.GetLogger().Debug("WebUI: {0} request to {1}", method.ToString(), url);

                    var request = new System.Net.Http.HttpRequestMessage(method, url);
                    if (data != null)
                    {
                        // data is sent as its ToString text, labelled as UTF-8 JSON.
                        request.Content = new System.Net.Http.StringContent(data.ToString(), System.Text.Encoding.UTF8, "application/json");
                        Logger.GetLogger().Debug("WebUI: Parameters: {0}", data);
                    }

                    System.Net.Http.HttpResponseMessage response = null;
                    try
                    {
                        response = await client.SendAsync(request);
                        string responseText = response.Content.ReadAsStringAsync().Result;
                        ExecuteCallback(jsCallback, httpJsonResponse((int)response.StatusCode, response.ReasonPhrase, responseText));
                    }
                    catch (Exception e)
                    {
                        Logger.GetLogger().Error(e, string.Format("WebUI: {0} Error.", method.ToString()));
                        // With no response, as when the host can't be reached, the status is 0.
                        ExecuteCallback(jsCallback, httpJsonResponse(response != null ? (int)response.StatusCode : 0, e.Message, ""));

                    }
                }
            }
        }

        /// <summary>
        /// fn names a global script function, which is called with args; errors from the script or
        /// the control are logged and give null.
        /// </summary>
        private object ExecuteCallback(string fn, params object[] args)
        {
            try
            {
                return this.wbWin.webView.InvokeScript(fn, args);
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error executing callback");
                return null;
            }

        }

        /// <summary>
        /// The body goes into the JSON unquoted, so it must already be JSON text, and an empty body
        /// becomes an empty string. Example: 404, Not Found, {"a":1} gives { "statusCode": 404,
        /// "statusText" : "Not Found", "body": {"a":1} }. A body that isn't valid JSON makes
        /// parsing fail, and ConvertToJsonObject then returns an object holding only an error
        /// field.
        /// </summary>
        private object httpJsonResponse(int statusCode, string statusText, string body)
        {
            string jsonString = string.Format("{{ \"statusCode\": {0}, \"statusText\" : \"{1}\", \"body\": {2} }}", statusCode, EscapeJsonString(statusText), (!string.IsNullOrEmpty(body) ? body : "\"\""));
            return ConvertToJsonObject(jsonString);
        }

        /// <summary>
        /// The clipboard is set on the window's dispatcher thread: directly when already on it,
        /// otherwise through a synchronous Invoke whose bool result is passed back.
        /// </summary>
        public bool copyToClipboard(string text)
        {
            if (this.wbWin.Dispatcher.CheckAccess())
            {
                return _copyToClipboard(text);
            }
            else
            {
                return (bool)this.wbWin.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Func<bool>(() =>
                {
                    return _copyToClipboard(text);
                }));
            }
        }

        public void displayNote(string type, string title, string body)
        {
            TaskbarNotification.Show(type, title, body);
        }

        public void updateWindowTitle(string title)
        { 
            this.wbWin.Title = title; 
        }
        
        public object getWindowSize()
        {
            // Invariant culture keeps the decimal point as '.', so 483.5 isn't written as 483,5,
            // which wouldn't parse as JSON.
            string jsonString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{ \"width\": {0}, \"height\": {1} }}", this.wbWin.Width, this.wbWin.Height);
            return ConvertToJsonObject(jsonString);
        }

        /// <summary>
        /// When the page asks for a smaller height than the current one, the change waits 300 ms.
        /// The comparison floors the current height, so 300 against 300.6 counts as equal. Because
        /// the method is async void, the script call returns at once. Zero or negative values leave
        /// that dimension unchanged.
        /// </summary>
        public async void resizeWindow(int width, int height)
        {
            if (height < Math.Floor(this.wbWin.Height))
                await System.Threading.Tasks.Task.Delay(300);

            if (width > 0)
                this.wbWin.Width = width;

            if (height > 0)
                this.wbWin.Height = height; 
        }


	    private bool _copyToClipboard(string text)
		{
			try
			{
				// Any failure is logged and reported to the script as false.
				Clipboard.SetDataObject(text);
				return true;
			}
			catch (Exception e)
			{
				Logger.GetLogger().Error(e, "WebUI: Error copy to clipboard.");
				return false;
			}
		}

        private string GetResourceContent(string path)
        { 
            return wbWin.GetResourceContent(path);
        }

        /// <summary>
        /// Keys and values are escaped and joined into a flat JSON object of strings, so path
        /// C:\docs becomes {"path":"C:\\docs"}, which is then parsed into a script object.
        /// </summary>
        private object ConvertToJsonObject(Dictionary<string, string> dict)
        {
            if (dict == null)
                return null;

            IEnumerable<string> items = dict.Select(d => string.Format("\"{0}\":\"{1}\"", EscapeJsonString(d.Key), EscapeJsonString(d.Value)));
            string jsonString = "{" + string.Join(",", items) + "}";
            return ConvertToJsonObject(jsonString);
        }

		/// <summary>
		/// Empty input becomes an empty object. The JSON text is encoded as a script string literal
		/// and passed to eval inside JSON.parse, so the page's engine builds the object returned to
		/// .NET. If parsing or the call throws, an object whose error field carries the exception
		/// message is built instead.
		/// </summary>
		private object ConvertToJsonObject(string jsonString)
		{
            if (string.IsNullOrEmpty(jsonString))
                jsonString = "{}";

            try 
            {
                // JSON.parse reads data only, so a response body that holds script is never run.
                return this.wbWin.webView.InvokeScript("eval", new object[] { "JSON.parse(\"" + System.Web.HttpUtility.JavaScriptStringEncode(jsonString) + "\")" });
            }
            catch (Exception e) 
            {
                return this.wbWin.webView.InvokeScript("eval", new object[] { "({\"error\":\"" + EscapeJsonString(e.Message) + "\"})"});
            }
		}

        private static string EscapeJsonString(string value)
        {
            if (value == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\')
                {
                    sb.Append("\\\\");
                    if (i + 1 < value.Length && value[i + 1] == '\\')
                        i++;
                }
                else if (c == '"')
                    sb.Append("\\\"");
                else if (c < 0x20 || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /******* notification method *******/
        public void shareCreated()
        {
            // Both share callbacks do the same thing: they signal a refresh for the path this
            // window was opened with.
            NotifyShareChange(GetCurrentFilePath());
        }

        public void shareDeleted()
        {
            NotifyShareChange(GetCurrentFilePath());
        }

        /// <summary>
        /// Reads the path query variable and collapses doubled backslashes, so C:\\docs becomes
        /// C:\docs; without a path it returns an empty string, which NotifyShareChange ignores.
        /// </summary>
        private string GetCurrentFilePath()
        {
            string path;
            if (this.wbWin.QueryVariables.TryGetValue("path", out path))
                return path.Replace("\\\\", "\\");
             
            return string.Empty;
        }

        /// <summary>
        /// The path is stored in a per-user registry value, and the key is created if needed; any
        /// registry error is ignored. The shell change notice is then sent twice, one second apart,
        /// and the async void call returns to the script at the delay.
        /// </summary>
        private async void NotifyShareChange(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\ObsaVio\DesktopApp", true);
                    if (regKey == null)
                    {
                        regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\ObsaVio\DesktopApp");
                    }
                    regKey.SetValue(@"shareReloadPath", path);
                    regKey.Close();
                }
                catch { }
                norvenor.DesktopApp.Common.Notifier.NotifyShellChange(path);
                await System.Threading.Tasks.Task.Delay(1000);
                norvenor.DesktopApp.Common.Notifier.NotifyShellChange(path);
            }
        }

        /// <summary>
        /// Same fixed value that ShowPublicShareWindow passes as the productType query variable.
        /// </summary>
        public string getProductType()
        {
            return "wd";
        }

    }    

}
