/*
 * A small chooser activity that asks how a part was obtained and returns the answer to its caller.
 * The caller can hide any of the three radio options through intent flags "specialOrder",
 * "ccorder" and "useditem", each of which defaults to true when absent. OK returns the chosen
 * option in the "ordertype" extra as "alreadyhad", "ccorder" or "specialorder".
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using static Aldator.Connect.Common.Settings;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Stock.CParts
{
    /// <summary>
    /// Radio-button chooser whose only output is the "ordertype" string in its Ok result.
    /// </summary>
    [Activity(Label = "Choose Order Type")]
    public class ChooseOrderType : BaseActivity
    {
        RadioButton m_alreadyHadPartRB;
        RadioButton m_specialOrderRB;
        RadioButton m_ccOrderRB;

        public ChooseOrderType()
            : base()
        {
            // Makes OnCreate close the screen when the cached job data has been reset.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.ChooseOrderType);

                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.DEBUG);
                    Finish();
                    return;
                }

                m_alreadyHadPartRB = FindViewById<RadioButton>(Resource.Id.chooseOrderTypeAlreadyHadPartRadioButton);
                m_specialOrderRB = FindViewById<RadioButton>(Resource.Id.chooseOrderTypeSpecialOrderPartRadioButton);
                // The special-order label names the job type using JobNameManager's singular name
                // in lower case.
                m_specialOrderRB.Text = "I need to special order a part for this " + JobNameManager.SingularName.ToLower();
                m_ccOrderRB = FindViewById<RadioButton>(Resource.Id.chooseOrderTypeCCSpecOrderRadioButton);

                m_alreadyHadPartRB.AddBorderToView(this);
                m_specialOrderRB.AddBorderToView(this);
                m_ccOrderRB.AddBorderToView(this);

                // A missing flag counts as true, so a caller that passes no extras gets all three
                // options.
                bool specialOrder = Intent.GetBooleanExtra("specialOrder", true);
                bool ccOrder = Intent.GetBooleanExtra("ccorder", true);
                bool usedItem = Intent.GetBooleanExtra("useditem", true);

                RadioGroup chooseOrderTypeRG = FindViewById<RadioGroup>(Resource.Id.chooseOrderTypeRadioGroup);
                // Hidden options are removed from the radio group rather than disabled, so they
                // cannot be checked.
                if (!specialOrder)
                {
                    chooseOrderTypeRG.RemoveView(m_specialOrderRB);
                }
                if (!ccOrder)
                {
                    chooseOrderTypeRG.RemoveView(m_ccOrderRB);
                }
                if (!usedItem)
                {
                    chooseOrderTypeRG.RemoveView(m_alreadyHadPartRB);
                }

                Button okButton = FindViewById<Button>(Resource.Id.chooseOrderTypeOKButton);
                okButton.Click += okButton_Click;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6434, "A problem occurred in ChooseOrderType.OnCreate", ex, AlertType.SERVER_AND_MISSIVE);
                // A setup failure is both reported to the server and shown to the user, and the
                // screen stays open.
                Toast.MakeText(this, "A problem occurred setting up the screen. Please contact support.", ToastLength.Long).Show();
            }


        }

        void okButton_Click(object sender, EventArgs e)
        {
                string type = null;

                // Checks run in a fixed order: already-had, then credit-card order, then special
                // order. If none is checked, the user gets a toast and the screen stays open with
                // no result set.
                if (m_alreadyHadPartRB.Checked)
                {
                    type = "alreadyhad";
                }
                else if (m_ccOrderRB.Checked)
                {
                    type = "ccorder";
                }
                else if (m_specialOrderRB.Checked)
                {
                    type = "specialorder";
                }
                else
                {
                    Toast.MakeText(this, "You must choose an option", ToastLength.Short).Show();
                    return;
                }

                Bundle bundle = new Bundle();
                bundle.PutString("ordertype", type);
                Intent i = new Intent();
                i.PutExtras(bundle);

                // Only a confirmed choice returns Ok. Leaving another way follows the base
                // activity's default result.
                SetResult(Result.Ok, i);
                Finish();
            
        }

    }
}
