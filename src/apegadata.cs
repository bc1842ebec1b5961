/*
 * Lets the user pick a date and returns it through publico. OK stores the picked day in
 * publico.datasel and sets publico.selok, while cancel leaves selok false. Because selok is
 * cleared on open, closing the screen any other way also reads as no date.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DaltaTro
{
    [Activity(Label = "Selecionar Data", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class apegadata : Activity
    {
        DatePicker calendar;
        Button bok;
        Button bcancel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.apegadata);

            publico.selok = false;

            calendar = FindViewById<DatePicker>(Resource.Id.datePicker1);

            bok = FindViewById<Button>(Resource.Id.Button01);
            bok.Click += (s, e) =>
            {
                // DatePicker months run from 0, hence the +1. The string is parsed back as
                // day/month/year whatever the device's culture.
                string ds = calendar.DayOfMonth.ToString("00") + "/" +
                    (calendar.Month + 1).ToString("00") + "/" + calendar.Year.ToString("0000");
                publico.datasel = DateTime.ParseExact(ds, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                publico.selok = true;
                this.Finish();
                return;
            };

            bcancel = FindViewById<Button>(Resource.Id.Button02);
            // Cancel clears selok explicitly, so apagamentos falls back to its default due date.
            bcancel.Click += (s, e) =>
            {
                publico.selok = false;
                this.Finish();
                return;
            };
        }
    }
}
