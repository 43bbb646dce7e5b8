/*
 * Serves webview requests and drives navigation through a single instance registered by Init.
 * HandleUrlAsync sends paths under /action/ to an ActionHandler built from the supplied actions
 * object and all other paths to StaticContentProvider. It turns any exception into a 500
 * plain-text response with a reason phrase. Navigate points the webview at the fixed Url, adding a
 * ticket as a query after a hash, and a ticket given before Init is held until the first Navigate
 * after it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Torsaria.Shared
{
    public class WebViewHandler
    {
        public const string Url = "http://torsaria";

        /// <summary>
        /// Holds the ticket from a Navigate call made before Init, and a later pre-Init call
        /// overwrites it, even with null.
        /// </summary>
        private static string _ticket;


        public static WebViewHandler Instance { get; private set; }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        /// <param name="handler"></param>
        public static void Init(WebViewHandler handler)
        {
            Instance = handler;
        }

        /// <summary>
        /// Navigates the webview.
        /// </summary>
        public static void Navigate(string ticket = null)
        {
            if (Instance == null)
            {
                // hold this for later
                _ticket = ticket;
                return;
            }

            // An explicit ticket wins over a held one, and clearing afterwards stops a held ticket
            // from being sent twice.
            ticket ??= _ticket;
            _ticket = null;

            Instance.NavigatePrivate(ticket);
        }

        private static string GetQueryString(IEnumerable<(string Key, string Value)> queries)
        {
            if (!queries.Any())
                return "";

            // For [("ticket","abc")] this gives "#?ticket=abc", with keys and values joined
            // exactly as given.
            return "#?" + string.Join("&", queries.Select(q => q.Key + "=" + q.Value));
        }

        private readonly ActionHandler _actionHandler;

        private readonly Action<Uri> _navigate;
        public string Host { get; }


        public WebViewHandler(object actions, Action<Uri> navigate, string host)
        {
            _actionHandler = new ActionHandler(actions);
            _navigate = navigate;
            Host = host;
        }

        public async Task<Response> HandleUrlAsync(Uri url, Stream body)
        {
            string error = null;
            Stream stream = null;

            string mime;
            int status;

            try
            {
                (stream, mime, status) = await HandleUrlPrivateAsync(url, body);
            }
            catch (Exception e)
            {
                // When an inner exception is present, its message becomes the response body
                // instead of the outer one.
                error = e.InnerException?.Message ?? e.Message;
                mime = "text/plain";
                status = 500;
            }

            // Only 200, 404 and 500 have phrases. Any other status throws here, outside the try,
            // and reaches the caller.
            var phrase = status switch
            {
                200 => "OK",
                404 => "Not Found",
                500 => "Internal Server Error",
                _ => throw new ArgumentException(nameof(status))
            };

            // With no stream, the body is the error message or else the phrase, as UTF-8 text.
            stream ??= new MemoryStream(Encoding.UTF8.GetBytes(error ?? phrase));

            return new(stream, mime, status, phrase);
        }

        public async Task<ActionResponse> HandleUrlPrivateAsync(Uri url, Stream body)
        {
            var localPath = url.AbsolutePath;

            const string prefix = "/action/";

            if (localPath.StartsWith(prefix))
            {
                // - Is an action. 
                var action = localPath[prefix.Length..];

                return await _actionHandler.RunActionAsync(action, body);
            }

            return StaticContentProvider.Get(url);
        }

        private void NavigatePrivate(string ticket)
        {
            var url = Url;

            var queries = new List<(string Key, string Value)>();

            if (!string.IsNullOrEmpty(ticket))
            {
                queries.Add(("ticket", ticket));
                _ticket = null;
            }

            url += GetQueryString(queries);

            _navigate.Invoke(new(url));
        }
    }
}
