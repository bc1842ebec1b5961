/*
 * Lists the devices held in publico.Dispositivos and, when one is tapped, records its address as
 * publico.DispSelecionado, sends a short test print to it through PrintToBT and closes the screen.
 * The list adapter gets the screen width in pixels along with the device list.
 */
using System;
using Environment = System.Environment;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DaltaTro
{
    [Activity(Label = "Selecionar Impressora", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class ASelDispositivo : Activity
    {
        //Controles
        ListView listaDisp;

        Conectados disp;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.locaimp);
            listaDisp = FindViewById<ListView>(Resource.Id.lvdisp);

            listaDisp.ItemClick += (s, e) =>
            {
                DispClick(e.Position);
            };

            listaDisp.Adapter = new ConectRowAdapter(this, publico.Dispositivos, Resources.DisplayMetrics.WidthPixels);
        }

        /// <summary>
        /// The tapped position indexes publico.Dispositivos directly, so the adapter must show that
        /// same list in the same order. The selection is stored before printing, so it is kept even
        /// if the print fails.
        /// </summary>
        private void DispClick(int posicao)
        {
            disp = publico.Dispositivos[posicao];
            publico.DispSelecionado = disp.Endereco;

            PrintToBT atual = new PrintToBT();

            atual.endereco = disp.Endereco;

            // Each ruler line marks every tenth column with '|'. The lines are 50 characters wide
            // when publico.t80mm is set and 32 otherwise, and the title is padded to roughly the
            // same width.
            if (!publico.t80mm)
            {
                atual.mensagem = "---------|---------|---------|--" + Environment.NewLine;
                atual.mensagem = atual.mensagem + "       IMPRESSAO DE TESTE       " + Environment.NewLine;
                atual.mensagem = atual.mensagem + "---------|---------|---------|--" + Environment.NewLine;
            }
            else
            {
                atual.mensagem = "---------|---------|---------|---------|---------|" + Environment.NewLine;
                atual.mensagem = atual.mensagem + "               IMPRESSAO DE TESTE                " + Environment.NewLine;
                atual.mensagem = atual.mensagem + "---------|---------|---------|---------|---------|" + Environment.NewLine;
            }

            atual.Imprimir(this);

            this.Finish();

        }
    }
}
