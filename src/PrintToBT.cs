/*
 * Sends the text in mensagem to a Bluetooth printer at the MAC address in endereco; both must be
 * set before a print call. Imprimir uses the platform API: it checks the adapter, picks the paired
 * device with that address, opens an insecure RFCOMM socket, writes the accent-stripped text as
 * ASCII, and waits ten seconds before closing. ImprimirBT does the same through
 * Com.ZJ.Btsdk.BluetoothService, whose connection state arrives as messages in manipulador. Each
 * step runs in Task.Run followed by Wait, so the calling thread stays blocked for the whole print.
 */
using System;
using System.Net.Http;
using System.Text;

using MySql.Data;
using MySql.Data.MySqlClient;

using System.Data;

using System.IO;


using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Media;
using Android.Graphics;
using Android.Provider;
using Android.Widget;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using FileNotFoundException = Java.IO.FileNotFoundException;
using IOException = Java.IO.IOException;
using Android;

using Android.App;

using SQLite;


using Android.Bluetooth;
using Java.Util;
using Java.IO;
using System.Threading.Tasks;
using Java.Lang;
using Android.Runtime;
using System.Threading;
using Android.App.Job;
using Android.Net;
using Uri = Android.Net.Uri;
using SignaturePad;

using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    public class PrintToBT
    {
        /// <summary>
        /// Imprimir sets this to the matching paired device and resets it to null at the start of
        /// each call.
        /// </summary>
        private BluetoothDevice bd;

        /// <summary>
        /// Each ImprimirBT call creates this and disposes it at the end, on both the normal path
        /// and the error path.
        /// </summary>
        private Com.ZJ.Btsdk.BluetoothService servico;
        private Android.Bluetooth.BluetoothDevice disp;



        public string mensagem { get; set; }
        public string endereco { get; set; }

        public void Imprimir(Android.Content.Context contexto)
        {
            BluetoothSocket socket = null;

            try
            {

                BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
                // DefaultAdapter is null on a device without Bluetooth. Each early exit here shows
                // the message, logs it through publico.gravarelog, and returns without printing.
                if (btAdapter == null)
                {
                    Toast.MakeText(contexto, "BlueTooth não localizado...", ToastLength.Long).Show();
                    Toast.MakeText(contexto, "BlueTooth não localizado...", ToastLength.Long).Show();
                    publico.gravarelog("Imprimir", "BlueTooth não localizado...", "");
                    return;
                }
                else
                {
                    if (btAdapter.IsEnabled == false)
                    {
                        Toast.MakeText(contexto, "BlueTooth desabilitado...", ToastLength.Long).Show();
                        Toast.MakeText(contexto, "BlueTooth desabilitado...", ToastLength.Long).Show();
                        publico.gravarelog("Imprimir", "BlueTooth desabilitado...", "");
                        return;
                    }
                }



                bd = null;

                // Addresses are compared after trimming, and the last match wins; if endereco is
                // null, Trim throws and control goes to the catch block.
                foreach (var b in btAdapter.BondedDevices)
                {
                    if (b.Address.Trim() == endereco.Trim())
                    {
                        bd = b;
                    }
                }

                if (bd == null)
                {
                    Toast.MakeText(contexto, "Dispositivo nao localizado...", ToastLength.Long).Show();
                    Toast.MakeText(contexto, "Dispositivo nao localizado...", ToastLength.Long).Show();
                    publico.gravarelog("Imprimir", "Dispositivo nao localizado", "");
                    return;
                }


                UUID uuid = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
                socket = bd.CreateInsecureRfcommSocketToServiceRecord(uuid);


                // Wait blocks until Connect finishes, and a connect failure reaches the catch
                // block wrapped in an AggregateException.
                Task.Run(() =>
                {
                    socket.Connect();

                }).Wait();



                Stream outStream = socket.OutputStream;
                // The text must be cleaned before ASCII encoding because Encoding.ASCII turns
                // every non-ASCII character into a question mark, so "Pão" becomes "Pao" rather
                // than "P?o". The cleaned text also replaces mensagem itself.
                mensagem = LimparTexto(mensagem);
                byte[] arrayOfByte = System.Text.Encoding.ASCII.GetBytes(mensagem);



                Task.Run(() =>
                {
                    outStream.Write(arrayOfByte, 0, arrayOfByte.Length);

                }).Wait();

                Task.Run(() =>
                {
                    outStream.Flush();

                }).Wait();



                Task.Run(() =>
                {

                    System.Threading.Thread.Sleep(10000);
                }).Wait();

                outStream.Close();
                socket.Close();
                socket.Dispose();
                System.GC.Collect();

            }
            catch (System.Exception e)
            {
                // socket is still null if the failure came before it was created, hence the
                // null-conditional Close.
                socket?.Close();
                Toast.MakeText(contexto, e.Message, ToastLength.Long).Show();
                Toast.MakeText(contexto, e.Message, ToastLength.Long).Show();
                publico.gravarelog("Imprimir", e.Message, "");
            }



        }

        /// <summary>
        /// Busy-waits on the calling thread by polling DateTime.Now and comparing only the seconds
        /// field, adding 60 when the minute rolls over. For example, starting at second 58 with
        /// segundos 5, a reading of second 3 becomes 63, giving 5 elapsed and ending the loop. The
        /// computed elapsed value always lies between 0 and 59.
        /// </summary>
        public void Espera(int segundos, Android.Content.Context contexto)
        {
            try
            {

                DateTime time1 = DateTime.Now;
                DateTime time2;
                int elapsedSeconds;
                int seconds = time1.Second;

                do
                {
                    time2 = DateTime.Now;
                    int seconds2 = time2.Second;

                    if (seconds2 < seconds)
                    {
                        seconds2 += 60;
                    }

                    elapsedSeconds = seconds2 - seconds;

                }
                while (elapsedSeconds < segundos);
            }
            catch (System.Exception e)
            {
                Toast.MakeText(contexto, e.Message, ToastLength.Long).Show();
                Toast.MakeText(contexto, e.Message, ToastLength.Long).Show();

            }

        }


        /// <summary>
        /// Replaces each character of textocorreto with the character at the same index in
        /// textoerrado; both strings hold 49 characters, so the indexes line up. Accented vowels
        /// lose their accent, ç and Ç become c and C, &amp; becomes E, and ª and º become a and o.
        /// Each pass of the loop replaces every occurrence of one character.
        /// </summary>
        public string LimparTexto(string texto)
        {
            string textocorreto = "áÁàÀâÂäÄãÃéÉèÈêÊëËíÍìÌîÎïÏóÓòÒôÔöÖõÕúÚùÙûÛüÜçÇ&ªº";
            string textoerrado = "aAaAaAaAaAeEeEeEeEiIiIiIiIoOoOoOoOoOuUuUuUuUcCEao";
            string textoretorno = texto;
            int i = 0;

            for (i = 0; i < textocorreto.Length; i++)
            {
                textoretorno = textoretorno.Replace(textocorreto.Substring(i, 1), textoerrado.Substring(i, 1));
            }


            return textoretorno;


        }


        /// <summary>
        /// Receives status messages from the service created in ImprimirBT. Codes 3, 2, 5 and 6
        /// each show a toast on the application context and write a log line, and any other code is
        /// ignored. As a field initializer, this one handler serves every print call on this
        /// instance.
        /// </summary>
        Android.OS.Handler manipulador = new Android.OS.Handler(delegate (Android.OS.Message m)
        {

            switch (m.What)
            {
                case 3:
                    Toast.MakeText(Android.App.Application.Context, "BT Conectado...", ToastLength.Long).Show();
                    publico.gravarelog("PrintToBT", "BT Conectado...", "");

                    break;

                case 2:


                    Toast.MakeText(Android.App.Application.Context, "BT Conectando...", ToastLength.Long).Show();
                    publico.gravarelog("PrintToBT", "BT Conectando...", "");
                    break;


                case 5:


                    Toast.MakeText(Android.App.Application.Context, "BT Conexao perdida...", ToastLength.Long).Show();
                    publico.gravarelog("PrintToBT", "BT Conexao perdida...", "");
                    break;

                case 6:

                    Toast.MakeText(Android.App.Application.Context, "BT Impossivel conectar...", ToastLength.Long).Show();
                    publico.gravarelog("PrintToBT", "BT Impossivel conectar...", "");
                    break;

                default:
                    break;
            }

        });

        public void ImprimirBT(Android.Content.Context contexto)
        {


            try
            {

                Task.Run(() =>
                {
                    // The service gets manipulador at construction, so its connection-state
                    // messages go to the handler above.
                    return servico = new Com.ZJ.Btsdk.BluetoothService(contexto, manipulador);
                }).Wait();



                // Both checks dispose the service before returning, so a failed check leaves no
                // service open.
                if (servico.IsAvailable == false)
                {
                    Toast.MakeText(contexto, "BT Indisponivel...", ToastLength.Long).Show();
                    publico.gravarelog("PrintToBT", "BT Indisponível...", "");
                    servico.Dispose();
                    return;

                }

                if (servico.IsBTopen == false)
                {
                    Toast.MakeText(contexto, "BT Desativado...", ToastLength.Long).Show();
                    publico.gravarelog("PrintToBT", "BT Desativado...", "");
                    servico.Dispose();
                    return;
                }



                Task.Run(() =>
                {
                    // Looks up the device by the MAC address in endereco for the Connect call
                    // below.
                    return disp = servico.GetDevByMac(endereco);
                }).Wait();



                Task.Run(() =>
                {
                    servico.Connect(disp);
                }).Wait();

                Task.Run(() =>
                {
                    // Unlike Imprimir, this sends the text as it is, without LimparTexto, and the
                    // service encodes it under the name GBK.
                    servico.SendMessage(mensagem, "GBK");
                }).Wait();


                // Waits ten seconds before disposing the service, as Imprimir does, which gives
                // the printer time to take in the buffered data.
                Task.Run(() =>
                {

                    System.Threading.Thread.Sleep(10000);
                }).Wait();

                servico.Dispose();

            }
            catch (System.Exception e)
            {
                // The service is still null if its constructor failed, hence the null-conditional
                // Dispose.
                servico?.Dispose();
                Toast.MakeText(contexto, e.Message, ToastLength.Long).Show();
                Toast.MakeText(contexto, e.Message, ToastLength.Long).Show();
                publico.gravarelog("PrintToBT", e.Message, "");
            }






        }





    }
}
