/*
 * Base for onboarding tutorial elements that are shown over native views.
 * SetTutorialStateBasedOnID fills the type, title, body text and step counter from Id, which only
 * derived classes can set and must set first. Dismiss notifies DidDismiss subscribers. Subclasses
 * supply the native views and the visibility checks.
 */
using System;
using System.Drawing;

namespace SolsaVel.Core.Services.Models.Tutorial
{
    public abstract class TutorialElementBase
    {
        public string Id { get; protected set; }

        public int Priority { get; protected set; }

        public TutorialElementType TutorialType { get; protected set; }

        public abstract object[] NativeUI { get; }

        public string Title { get; set; }

        public string[] Body { get; set; }

        public Size Offset { get; set; } = Size.Empty;

        public float Padding { get; set; } = 12f;

        public bool CircularReveal { get; set; } = true;

        /// <summary>
        /// CurrentCount and TotalCount give the step position, for example step 3 of 5 for
        /// EditButtonId. They stay 0 for the welcome and congratulations elements.
        /// </summary>
        public int CurrentCount { get; private set; }

        public int TotalCount { get; private set; }

        public bool IsAtTop { get; private set; } = false;

        public event EventHandler DidDismiss;
        
        public void SetTutorialStateBasedOnID()
        {
            // Five counted steps run from StartButtonId (1) to HelpId (5). The welcome and
            // congratulations elements sit outside the count and set a Title, which the counted
            // steps leave unchanged.
            int totalCount = 5;
            // The switch has no default, so an Id that matches no case, including null, changes
            // nothing.
            switch (Id)
            {
                case "WelcomeId":
                    // Welcome
                    TutorialType = TutorialElementType.TapToContinue;
                    Title = Core.Strings.Localisation.On_Boarding_Tooltips_Welcome_Title;
                    Body = new[] { Core.Strings.Localisation.On_Boarding_Tooltips_Welcome_Subtitle };
                    break;
                case "StartButtonId":
                    // Start Button
                    TutorialType = TutorialElementType.Tooltip_NewOnBoarding;
                    Body = new[] { Core.Strings.Localisation.On_Boarding_Tooltips_Start_Measurement };
                    CurrentCount = 1;
                    TotalCount = totalCount;
                    break;
                case "FileButtonId":
                    // File Button
                    TutorialType = TutorialElementType.Tooltip_NewOnBoarding;
                    Body = new[] { Core.Strings.Localisation.On_Boarding_Tooltips_File_Button };
                    CurrentCount = 2;
                    TotalCount = totalCount;
                    break;
                case "EditButtonId":
                    // Edit Button
                    TutorialType = TutorialElementType.Tooltip_NewOnBoarding;
                    Body = new[] { Core.Strings.Localisation.On_Boarding_Tooltips_Edit_Button };
                    CurrentCount = 3;
                    TotalCount = totalCount;
                    break;
                case "TimerId":
                    // Timer
                    TutorialType = TutorialElementType.MeasurementBar;
                    Body = new[] { Core.Strings.Localisation.On_Boarding_Tooltips_Timer };
                    CurrentCount = 4;
                    TotalCount = totalCount;
                    break;
                case "HelpId":
                    // Help
                    TutorialType = TutorialElementType.Tooltip_NewOnBoarding;
                    Body = new[] { Core.Strings.Localisation.On_Boarding_Tooltips_Help };
                    CurrentCount = 5;
                    TotalCount = totalCount;
                    // HelpId is the only case that sets IsAtTop, and nothing here resets it.
                    IsAtTop = true;
                    break;
                case "CongratulationsId":
                    // Congratulations
                    TutorialType = TutorialElementType.ContinueText;
                    Title = Core.Strings.Localisation.On_Boarding_Tooltips_Congrats_Title;
                    Body = new[] { Core.Strings.Localisation.On_Boarding_Tooltips_Congrats_Subtitle };
                    break;

            }
        }
        
        public void Dismiss()
        {
            // Handlers run synchronously on the calling thread; with no subscribers the call does
            // nothing.
            DidDismiss?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Implemented by subclasses over their native views.
        /// </summary>
        public abstract bool IsVisible();

        public abstract bool IsSubviewVisible(object nativeUI);
    }
}
