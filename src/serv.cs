/*
 * Talks to an HTTP service on port 63299 of the host in servidor, sending the vendedor number, a
 * pedido code and a dados payload as query parameters of GET requests. Outgoing text is made
 * Base64 by TextoTo64 and URL-friendly by EncodeBase64. Each reply loses its first and last
 * character and is undone by DecodeBase64 and then TextoFrom64. AcessarServico does one exchange,
 * while PostServico spreads large payloads over several requests. Failures end in toasts on the
 * given context and an empty result.
 */
using System;
using Android.Content;
using System.IO;
using System.Net;
using System.Xml;
using Android.Widget;

namespace DaltaTro
{
    public static class serv
    {
        /// <summary>
        /// Returns the decoded reply text. If building, sending or decoding fails, it shows the
        /// error and returns an empty string.
        /// </summary>
        public static string AcessarServico(string pedido, string dados, Context contexto)
        {
            string dadosRetorno="";
            // This is built before the try, so a null servidor or pedido throws to the caller
            // instead of showing a toast.
            string cDados = "http://" + servidor.Trim() + ":63299/api?vendedor=" + vendedor.ToString() + "&pedido=" + pedido.Trim() + "&dados=";
            string respostaServidor;            
            WebClient req;

            try
            {
                cDados = cDados + EncodeBase64(TextoTo64(dados));                
                req= new WebClient();
                respostaServidor= req.DownloadString(cDados);

                // The reply's first and last characters are dropped before decoding, so for a
                // reply "xABCy" only ABC is decoded. A reply shorter than two characters throws
                // here and ends in the catch.
                respostaServidor = respostaServidor.Substring(1);
                respostaServidor = respostaServidor.Substring(0, respostaServidor.Length-1);
                dadosRetorno = TextoFrom64(DecodeBase64(respostaServidor));
                return dadosRetorno;
            }
            catch (Exception Erro)
            {
                Toast.MakeText(contexto, "Serviço: " + Erro.Message, ToastLength.Long).Show();
                Toast.MakeText(contexto, "Serviço: " + Erro.Message, ToastLength.Long).Show();
                return "";
            }
        }

        /// <summary>
        /// Sends info under pedido in one request when its Base64 form is under 10000 characters,
        /// and returns the decoded reply. Longer forms are cut into 10000-character pieces sent as
        /// P1, then P2 for middle pieces and PX for the last. That path returns an empty string
        /// whether it finishes or stops on an error.
        /// </summary>
        public static string PostServico(string pedido,string info,Context contexto)
        {
            XmlDocument xmlDoc = new XmlDocument() ;
            string cDados = "http://" + servidor.Trim() + ":63299/api?vendedor=" + vendedor.ToString();
            string dadosRetorno;
            string respostaServidor; 
            string cons64="";
            string pedido64="";
            WebClient req;
            int i;

            try
            {
                pedido64 = info;
                pedido64=TextoTo64(pedido64);

                i = pedido64.Length;
                                   
                // The limit counts Base64 characters, measured before EncodeBase64, which keeps
                // the length the same.
                if (i < 10000)
                {
                    cDados = cDados + "&pedido=" + pedido.Trim() + "&dados=" + EncodeBase64(pedido64);
                    req = new WebClient();
                    respostaServidor = req.DownloadString(cDados);

                    respostaServidor = respostaServidor.Substring(1);
                    respostaServidor = respostaServidor.Substring(0, respostaServidor.Length - 1);
                    dadosRetorno = TextoFrom64(DecodeBase64(respostaServidor));

                    return dadosRetorno;
                }
                else
                {
                    cons64 = pedido64.Substring(0, 10000);
                    pedido64 = pedido64.Substring(10000);
                    cDados = cDados + "&pedido=P1&dados=" + EncodeBase64(cons64);
                    req = new WebClient();
                    respostaServidor = req.DownloadString(cDados);

                    respostaServidor = respostaServidor.Substring(1);
                    respostaServidor = respostaServidor.Substring(0, respostaServidor.Length - 1);
                    dadosRetorno = TextoFrom64(DecodeBase64(respostaServidor));
                    // A reply with an erro element stops the upload and shows that element's text.
                    // A reply that is not XML only shows the parse message, and sending goes on.
                    try
                    {
                        xmlDoc.LoadXml(dadosRetorno);
                        if (xmlDoc.GetElementsByTagName("erro").Count > 0)
                        {
                            Toast.MakeText(contexto, "Post: " + xmlDoc.GetElementsByTagName("erro").Item(0).InnerText.Trim(), ToastLength.Long).Show();
                            Toast.MakeText(contexto, "Post: " + xmlDoc.GetElementsByTagName("erro").Item(0).InnerText.Trim(), ToastLength.Long).Show();
                            return "";
                        }
                    }
                    catch(Exception err)
                    {
                        Toast.MakeText(contexto, "Post: " + err.Message, ToastLength.Long).Show();
                        Toast.MakeText(contexto, "Post: " + err.Message, ToastLength.Long).Show();
                    }
                    
                    // Example: 25000 characters go as P1 with 10000, P2 with 10000 and PX with
                    // 5000, while exactly 20000 go as P1 and PX. With exactly 10000 the whole text
                    // went as P1, and this loop still sends one PX with empty data.
                    do
                    {
                        if (pedido64.Length <= 10000) 
                        { 
                            cons64 = pedido64;
                            pedido64 = "" ;
                            // The URL is rebuilt from scratch on each pass because cDados from the
                            // first request already carries its pedido and dados.
                            cDados = "http://" + servidor.Trim() + ":63299/api?vendedor=" + vendedor.ToString() + "&pedido=PX&dados=" + EncodeBase64(cons64);
                        }
                        else 
                        {
                            cons64 = pedido64.Substring(0, 10000);
                            pedido64 = pedido64.Substring(10000);
                            cDados = "http://" + servidor.Trim() + ":63299/api?vendedor=" + vendedor.ToString() + "&pedido=P2" + "&dados=" + EncodeBase64(cons64);
                        }

                        req = new WebClient();
                        respostaServidor = req.DownloadString(cDados);
                        respostaServidor = respostaServidor.Substring(1);
                        respostaServidor = respostaServidor.Substring(0, respostaServidor.Length - 1);
                        dadosRetorno = TextoFrom64(DecodeBase64(respostaServidor));
                        try
                        {
                            xmlDoc.LoadXml(dadosRetorno);
                            if (xmlDoc.GetElementsByTagName("erro").Count > 0)
                            {
                                Toast.MakeText(contexto, "Post: "+ xmlDoc.GetElementsByTagName("erro").Item(0).InnerText.Trim(), ToastLength.Long).Show();
                                Toast.MakeText(contexto, "Post: " + xmlDoc.GetElementsByTagName("erro").Item(0).InnerText.Trim(), ToastLength.Long).Show();
                                return "";
                            }
                        }
                        catch (Exception err)
                        {
                            Toast.MakeText(contexto, "Post: " + err.Message, ToastLength.Long).Show();
                            Toast.MakeText(contexto, "Post: " + err.Message, ToastLength.Long).Show();
                        }
                    } while (pedido64 != "");
                    
                    return "";
                }
                
            }
            catch (Exception Erro)
            {
                Toast.MakeText(contexto, "Post: " + Erro.Message, ToastLength.Long).Show();
                Toast.MakeText(contexto, "Post: " + Erro.Message, ToastLength.Long).Show();
                return "";
            }
        }

        #region Base64
        /// <summary>
        /// Writes the text through a StreamWriter, which uses UTF-8 without a byte order mark, and
        /// returns those bytes as Base64. For example, "é" becomes two bytes and then four Base64
        /// characters.
        /// </summary>
        public static string TextoTo64(string texto)
        {            
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            string cDados="";
            
            try
            {                
                sw.Write(texto);
                sw.Flush();
          
                byte[] encodedBytes = ms.ToArray();
                cDados = Convert.ToBase64String(encodedBytes);                
                return cDados;
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                return "";
            }
        }

        /// <summary>
        /// Base64 text that does not decode makes the catch return an empty string.
        /// </summary>
        public static string TextoFrom64(string texto)
        {
            MemoryStream msRead = new MemoryStream();
            StreamReader strmReader = new StreamReader(msRead);
            string sRetorno="";
            
            try
            {                
                byte[] decodedBytes = Convert.FromBase64String(texto);

                msRead = new MemoryStream(decodedBytes);
                strmReader = new StreamReader(msRead);

                string decodedText = strmReader.ReadToEnd();
                sRetorno = decodedText;
                return sRetorno;
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                return "";
            }
        }

        /// <summary>
        /// Only swaps characters, so the length stays the same: "a+b/c=" becomes "a.b_c,", and
        /// DecodeBase64 applies the reverse mapping.
        /// </summary>
        public static string EncodeBase64(string texto)
        {
            string text64="";
            try
            {
                text64 = texto;
                text64=text64.Replace("+", ".");
                text64= text64.Replace("/", "_");
                text64 = text64.Replace("=", ",");
                return text64;
            }
            catch (Exception )
            {  
                return "";
            }
        }

        /// <summary>
        /// The reverse mapping holds only if the text had no periods, underscores or commas before
        /// EncodeBase64, which is true of Base64 output.
        /// </summary>
        public static string DecodeBase64(string texto)
        {
            string clear = "";
            try
            {
                clear = texto;
                clear = clear.Replace(".", "+");
                clear = clear.Replace("_", "/");
                clear = clear.Replace(",", "=");
                return clear;
            }
            catch (Exception )
            {
                return "";
            }
        }
        #endregion


        #region Variaveis
        /// <summary>
        /// Every request uses these. servidor is trimmed into the host name, and vendedor is sent
        /// as the vendedor parameter.
        /// </summary>
        public static string servidor = "";
        public static int vendedor=0;
        
        #endregion
    }
}
