using System.Threading.Tasks;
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
        /// Marks the app as loaded, then waits until publico.fecharsplash is set true elsewhere.
        /// Only then does the activity finish. The wait pauses without holding the UI thread, so
        /// the splash draws, and each pass reads the flag afresh after its pause.
        /// </summary>
        public async void Fechar()
        {
            publico.loaded = true;
            do
            {
                await Task.Delay(100);
            } while (!publico.fecharsplash);

            Finish();
        }               


   }
}
