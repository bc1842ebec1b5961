using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    [Activity(Label = "Seleção de Grupo", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ASelGrupo : Activity
    {
        ISharedPreferences config;
        ISharedPreferencesEditor editar;
        ListView lGrupo;

        //variaveis de função
        IList<GruposRow> lista;

        MeuDB db = new MeuDB();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.selecao_grupos);

            lGrupo = FindViewById<ListView>(Resource.Id.lGrupo);

            lista = db.ListarGrupos();

            lGrupo.Adapter = new GruposRowAdapter(this, lista);
            lGrupo.ItemClick += (s, e) => ItemClick(e.Position);

        }

        private void ItemClick(int posicao)
        {
            config = PreferenceManager.GetDefaultSharedPreferences(this);
            editar = config.Edit();

            // Stores the group of the tapped row under "grupocat" (the "grupo" setting is the import filter, a long); the position indexes the same list
            // given to the adapter, so rows and data stay aligned.
            editar.PutString("grupocat", lista[posicao].Grupo.ToString());
            // Apply writes in the background, before the catalogue starts.
            editar.Apply();

            Intent myIntent = new Intent(this, typeof(ACatalogo));
            // Request code 1 only makes OnActivityResult run.
            StartActivityForResult(myIntent, 1);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            GC.Collect();
            // Closes on any return from the catalogue, whatever the request code or result, so
            // backing out of the catalogue also leaves this screen.
            Finish();
        }
    }
}
