// Stand-in for the Unity engine's API: UnityEngine.Networking (UnityWebRequest), sending the real
// HTTP request with System.Net.Http while the frames keep running.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient cliente;

        static UnityWebRequest()
        {
            // The local server stand-in uses a self-signed certificate for localhost.
            RemoteCertificateValidationCallback confiar = (s, cert, cadena, errores) =>
                errores == SslPolicyErrors.None || cert?.Subject == "CN=localhost";
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = confiar;
            cliente = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (m, cert, cadena, errores) => confiar(m, cert, cadena, errores)
            });
        }

        readonly List<KeyValuePair<string, string>> cabeceras = new List<KeyValuePair<string, string>>();
        internal volatile bool terminada;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => terminada;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => cabeceras.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(Enviar);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        async Task Enviar()
        {
            HttpResponseMessage respuesta = null;
            try
            {
                var mensaje = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) mensaje.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var c in cabeceras)
                    if (!mensaje.Headers.TryAddWithoutValidation(c.Key, c.Value))
                        mensaje.Content?.Headers.TryAddWithoutValidation(c.Key, c.Value);
                respuesta = await cliente.SendAsync(mensaje).ConfigureAwait(false);
                responseCode = (long)respuesta.StatusCode;
            }
            catch (Exception e)
            {
                Terminar(Result.ConnectionError, e.GetBaseException().Message);
                return;
            }
            try
            {
                var datos = await respuesta.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (downloadHandler != null)
                {
                    downloadHandler.data = datos;
                    downloadHandler.text = Encoding.UTF8.GetString(datos);
                }
                if (responseCode >= 400)
                    Terminar(Result.ProtocolError, $"HTTP/1.1 {responseCode} {respuesta.ReasonPhrase}");
                else
                    Terminar(Result.Success, null);
            }
            catch (Exception e)
            {
                Terminar(Result.DataProcessingError, e.GetBaseException().Message);
            }
            finally { respuesta.Dispose(); }
        }

        void Terminar(Result r, string e)
        {
            result = r;
            error = e;
            terminada = true;
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
        public byte[] data { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }
}
