using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace DaltaTro
{
    [Activity(Label = "splash")]
    public class splash : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Splash);
            Fechar();
        }

        /// <summary>
        /// Marks the app as loaded, then holds OnCreate until publico.fecharsplash is set true
        /// elsewhere. Only then does the activity finish.
        /// </summary>
        public void Fechar()
        {
            publico.loaded = true;
            do
            {
            } while (!publico.fecharsplash);

            Finish();
        }               


   }
}
