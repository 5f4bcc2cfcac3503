/*
 * Serves the web client files and geometry data over HTTP with an HttpListener. Start registers
 * the single prefix, starts listening and queues one asynchronous accept. Each GetContextCallback
 * queues the next accept before it handles its own request. The path /getgeometry builds a
 * DTOforRender from the shared database through spmGeometry and returns it as JSON, and any other
 * path is mapped to a file in the webclient folder beside the running assembly. The database, the
 * two flags and rootDir are fixed at construction and shared by every request, and Stop uses the
 * listener that only Start creates.
 */
using System.Net;
using System.Reflection;
using System.Text;
using obdera.spm.db;
using obdera.spm.DTO;
using obdera.spm.geo;
using obdera.tools;

namespace obdera.spm.back
{
    /// <summary>
    /// Класс сервера обработки запросов.
    /// Отдает файлы веб-клиента и данные геометрии для отрисовки.
    /// </summary>
    public class Server
    {
        private HttpListener _listener;
        private string _prefix_listening;
        private obdera.tools.LogMessagesManager _log;
        /// <summary>
        /// Raised with Interlocked in the callback because callbacks can run at the same time on
        /// pool threads; it starts at 0, so the first request is number 1.
        /// </summary>
        private int _requestCount;
        private spmDB _db;
        /// <summary>
        /// Both flags are copied into every geometry response.
        /// </summary>
        private bool _doCSG;
        private bool _doStereo;
        /// <summary>
        /// Passed to CompileItemsForRender for each /getgeometry request.
        /// </summary>
        private string _rootDir;

        /// <summary>
        /// Конструктор класса сервера
        /// </summary>
        /// <param name="prefix_listening"></param>
        /// <param name="db"></param>
        /// <param name="doCSG"></param>
        /// <param name="doStereo"></param>
        /// <param name="rootDir"></param>
        public Server(string prefix_listening, spmDB db, bool doCSG, bool doStereo, string rootDir)
        {
            _rootDir= rootDir;
            _db = db;
            _doCSG = doCSG;
            _doStereo = doStereo;
            InitServer(prefix_listening);
        }

        /// <summary>
        /// Приватная процедура инициализации сервера. Тут создается лог.
        /// Устанавливается _prefix_listening
        /// </summary>
        /// <param name="prefix_listening"></param>
        private void InitServer(string prefix_listening)
        {
            _requestCount = 0;
            _log = new LogMessagesManager(typeof(Server));
            _prefix_listening = prefix_listening;
        }

        /// <summary>
        /// Запуск сервера
        /// </summary>
        /// <returns>true, если сервер запущен</returns>
        public bool Start()
        {
            if (!HttpListener.IsSupported)
            {
                _log.Error("HttpListener не поддерживается данной платформой");
                _log.Info("Сервер НЕ запущен");
                return false;
            }
            _listener = new HttpListener();
            // Prefixes.Add runs outside the try block, so a prefix the listener rejects throws out
            // of Start instead of returning false.
            _listener.Prefixes.Add(_prefix_listening);

            bool started = false;
            try
            {
                // Any exception from starting the listener is logged and turns into a false
                // result.
                _listener.Start();
                started = true;
            }
            catch (Exception ex)
            {
                started = false;
                _log.Error(ex, "Ошибка запуска процедуры прослушивания соединений");
            }
            if (started)
            {
                // Only one accept is pending at a time; each callback queues the next one.
                _listener.BeginGetContext(GetContextCallback, null);
                _log.Info("Сервер запущен");
            }
            return started;
        }

        /// <summary>
        /// Корректное завершение работы сервера
        /// </summary>
        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
                _log.Info("Сервер остановлен");
            }
        }

        private void PrepareGeometry()
        {

        }

        /// <summary>
        /// Функция обработчик запроса.
        /// Вызывается при зхапросе с клиента
        /// </summary>
        /// <param name="ar"></param>
        private void GetContextCallback(IAsyncResult ar)
        {

            // The number is taken before EndGetContext, so a failed accept still uses up a number.
            int requestNumber = Interlocked.Increment(ref _requestCount);
            HttpListenerContext context = null;
            try
            {
                context = _listener.EndGetContext(ar);
                // The next accept is queued right after this one completes, so new requests are
                // accepted while this one is processed. If EndGetContext throws, for example once
                // the listener has been stopped, no new accept is queued and the chain ends.
                _listener.BeginGetContext(GetContextCallback, null);
            }
            catch (Exception ex)
            {
                _log.Warn(ex, "Проблема асинхронного получения контекста");
            }

            if (context == null) { _log.Trace("Контекст не получен, завершаем итерацию обработки"); return; }

            // An empty buffer means the answer text is encoded at the end; a filled buffer means a
            // binary file is sent as is.
            byte[] buffer = new byte[0];
            string requestText = String.Empty;
            int statusCode = 200;
            
            // These defaults form the body of every response that no branch replaces, including
            // the 404 and 500 cases: a small page that echoes the HTML-encoded RawUrl and the
            // request number.
            string contentType = "text/html;charset=\"utf-8\"";
            string answer = String.Format("<html><head><title>Статистика</title></head><body>Ваш запрос, \"{0}\", был получен.<br /> Номер запроса: #{1}."
                    , WebUtility.HtmlEncode(context.Request.RawUrl), requestNumber);


            // AbsolutePath leaves out the query string, and unescaping turns "/a%20b.js" into a
            // lookup of "a b.js".
            string urlPath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            _log.Trace(String.Format("RawUrl: {0}", context.Request.RawUrl));

            try
            {
            requestText = GetRequestText(context);


            if(urlPath=="/") { urlPath = "/index.html"; }

            if(urlPath== "/getgeometry")
            {
                spmGeometry geometry = new spmGeometry();
                // A new spmGeometry is built for each request, and the flags are set on its result
                // after it is compiled.
                DTOforRender nextData = geometry.CompileItemsForRender(_db, _rootDir, _doCSG);
                    nextData.doCSG = _doCSG;
                    nextData.doStereo = _doStereo;

                contentType = "application/json;charset=\"utf-8\"";
                answer = ObjectConverterManager.GetJSONStringFromObject(nextData);
            } else {
                // / является стартовой страницей
                string webclient_dir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar.ToString()+"webclient");
                // GetFullPath resolves ".." segments. "/css/site.css" maps to
                // webclient/css/site.css, while "/../x" resolves to the folder above webclient and
                // fails the check below, which gives a 404.
                string file_path = Path.GetFullPath(webclient_dir + urlPath);
                FileInfo fi = new FileInfo(file_path);
                // The separator is appended before the ordinal prefix test so that a sibling
                // folder such as "webclient2" does not match.
                bool insideWebclient = file_path.StartsWith(webclient_dir + Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal);
                if (insideWebclient && fi.Exists)
                {
                    string ret_string = string.Empty;
                    // The extension is lowercased, so ".HTML", ".CSS" and ".JS" are treated as
                    // text as well.
                    if (fi.Extension.ToLower()== ".html")
                    {
                        contentType = "text/html";
                        ret_string = File.ReadAllText(file_path); ;
                        // The exact path "/view.html" gets the listener prefix put in place of its
                        // placeholder, so that page receives the server address.
                        if (urlPath== "/view.html")
                        {
                            ret_string = ret_string.Replace("[SPMSERVERURL]", _prefix_listening);
                        }


                    }
                    if (fi.Extension.ToLower() == ".css")
                    {
                        contentType = "text/css";
                        ret_string = File.ReadAllText(file_path);
                    }
                    if (fi.Extension.ToLower() == ".js")
                    {
                        contentType = "text/javascript";
                        ret_string = File.ReadAllText(file_path);
                    }



                    // Files with any other extension leave ret_string empty and are sent as raw
                    // bytes. An empty .html, .css or .js file also lands here; its byte array is
                    // empty, so the default page is sent with the octet-stream type.
                    if(ret_string == string.Empty)
                    {
                        contentType = "application/octet-stream";
                        buffer = File.ReadAllBytes(file_path);
                    } else
                    {
                        answer = ret_string;
                    }
                }
                else
                {
                    statusCode = 404;
                }
            }
            }
            catch (Exception ex)
            {
                // An exception while routing, reading a file or compiling geometry gives status
                // 500. The body is whatever answer holds at that point, usually the default page.
                statusCode = 500;
                _log.Error(ex, "Ошибка обработки запроса");
            }


            HttpListenerResponse response = context.Response;
            response.StatusCode = statusCode;
            if (buffer.Length == 0)
            {
                buffer = System.Text.Encoding.UTF8.GetBytes(answer);
            }
            response.ContentType = contentType;
            // The length is set before writing because HttpListener sends headers with the first
            // write.
            response.ContentLength64 = buffer.Length;
            try {
                response.OutputStream.Write(buffer, 0, buffer.Length);
            } catch(Exception ex)
            {
                _log.Error(ex, String.Format("Ошибка записи в поток ответа. buffer.Length={0}; response.ContentType={1};", buffer.Length, response.ContentType));

            }
            // Closing the output stream completes the response. It runs even after a failed write.
            response.OutputStream.Close();

        }

        /// <summary>
        /// Reads the whole request body as UTF-8. Disposing the reader also closes the request
        /// input stream.
        /// </summary>
        private string GetRequestText(HttpListenerContext context)
        {
            string retStr = string.Empty;
            
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                retStr = reader.ReadToEnd();
            }

            return retStr;
        }
    }
}
