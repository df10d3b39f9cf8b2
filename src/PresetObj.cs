/*
 * Captures the metronome settings shown in a MainWindow, saves them to a binary file and restores
 * them to the window. The constructor reads every control into private fields and remembers the
 * window. SavePreset writes those fields with BinaryFormatter. LoadPreset(file) reads a file back
 * through PresetBinder, copies the values into this instance and then pushes them onto the window.
 * LoadPreset() pushes the values captured at construction again. Each public method logs
 * exceptions through Logger instead of throwing them to the caller.
 */
using System;
using System.Linq;

namespace WPFMetronom
{
    /// <summary>
    /// BinaryFormatter refuses to write a type that lacks this attribute.
    /// </summary>
    [Serializable ()]
    class PresetObj
    {
        /// <summary>
        /// The window is not written to the file, so a deserialized copy has no window. This is why
        /// LoadPreset copies the loaded values into this instance, which still holds one.
        /// </summary>
        [NonSerialized()]
        MainWindow mmwMainWindow;

        bool mbSimpleOrExtend;
        bool mbIsCountDownChecked;
        int miSliderCountDown;
        int miSliderSpeedSimple;
        bool mbIsSimpleTimeChecked;
        int miSliderSimpleTimer;
        int miSliderSpeedExtendStart;
        int miSliderSpeedExtendFinish;
        int miSliderStepPart;
        bool mbStepOrPart;
        int miSliderTimeHit;
        bool mbTimeOrHit;
        /// <summary>
        /// Holds the repeat/loop slider value as an int, despite its prefix.
        /// </summary>
        int mbSliderRepeatLoop;
        bool mbIsRepeatLoopChecked;
        bool mbRepeatOrLoop;





        /// <summary>
        /// Slider values are doubles and the casts drop any fraction, so 120.7 is stored as 120. If
        /// any read throws, for example IsChecked.Value on an unset checkbox, the fields after it
        /// keep their defaults and the error is logged.
        /// </summary>
        public PresetObj(MainWindow mainWindow)
        {
            try
            {
                mmwMainWindow = mainWindow;
                mbSimpleOrExtend = mmwMainWindow.SimpleOrExtend;
                mbIsCountDownChecked = mmwMainWindow.checkBoxCountdown.IsChecked.Value;
                miSliderCountDown = (int)mmwMainWindow.sliderCountdown.Value;
                miSliderSpeedSimple = (int)mmwMainWindow.sliderSpeedSimple.Value;
                mbIsSimpleTimeChecked = mmwMainWindow.checkBoxSimpleTime.IsChecked.Value;
                miSliderSimpleTimer = (int)mmwMainWindow.sliderSimpleTimer.Value;
                miSliderSpeedExtendStart = (int)mmwMainWindow.sliderSpeedExtendStart.Value;
                miSliderSpeedExtendFinish = (int)mmwMainWindow.sliderSpeedExtendFinish.Value;
                miSliderStepPart = (int)mmwMainWindow.sliderStepPart.Value;
                mbStepOrPart = mmwMainWindow.StepOrPart;
                miSliderTimeHit = (int)mmwMainWindow.sliderTimeHit.Value;
                mbTimeOrHit = mmwMainWindow.TimeOrHit;
                mbSliderRepeatLoop = (int)mmwMainWindow.sliderRepeatLoop.Value;
                mbIsRepeatLoopChecked = mmwMainWindow.checkBoxRepeatLoop.IsChecked.Value;
                mbRepeatOrLoop = mmwMainWindow.RepeatOrLoop;
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }



        /// <summary>
        /// Writes every stored value back onto the window's controls and properties, in the same
        /// set of fields the constructor reads. It is private, so callers reach it only through the
        /// two LoadPreset overloads.
        /// </summary>
        private void ActivatePreset()
        {
            try
            {
                mmwMainWindow.SimpleOrExtend = mbSimpleOrExtend;
                // The stored flag also selects which radio button is checked: true checks the
                // simple one, false the extended one.
                if (mbSimpleOrExtend)
                    mmwMainWindow.radioButtonSimple.IsChecked = true;
                else
                    mmwMainWindow.radioButtonExtended.IsChecked = true;
                mmwMainWindow.checkBoxCountdown.IsChecked = mbIsCountDownChecked;
                mmwMainWindow.sliderCountdown.Value = miSliderCountDown;
                mmwMainWindow.sliderSpeedSimple.Value = miSliderSpeedSimple;
                mmwMainWindow.checkBoxSimpleTime.IsChecked = mbIsSimpleTimeChecked;
                mmwMainWindow.sliderSimpleTimer.Value = miSliderSimpleTimer;
                mmwMainWindow.sliderSpeedExtendStart.Value = miSliderSpeedExtendStart;
                mmwMainWindow.sliderSpeedExtendFinish.Value = miSliderSpeedExtendFinish;
                mmwMainWindow.sliderStepPart.Value = miSliderStepPart;
                mmwMainWindow.StepOrPart = mbStepOrPart;
                mmwMainWindow.sliderTimeHit.Value = miSliderTimeHit;
                mmwMainWindow.TimeOrHit = mbTimeOrHit;
                mmwMainWindow.sliderRepeatLoop.Value = mbSliderRepeatLoop;
                mmwMainWindow.checkBoxRepeatLoop.IsChecked = mbIsRepeatLoopChecked;
                mmwMainWindow.RepeatOrLoop = mbRepeatOrLoop;
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }



        public void LoadPreset(string sFileName)
        {
            try
            {
                PresetObj poTemp;
                // The stream is closed whether Deserialize succeeds or throws.
                using (System.IO.FileStream fs = new System.IO.FileStream(sFileName,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bf.Binder = new PresetBinder();
                    // The binder throws for any type other than PresetObj, so a file holding
                    // another type ends in the catch below.
                    poTemp = (PresetObj)bf.Deserialize(fs);
                }
                // Values are copied only after deserialization has fully succeeded. A missing,
                // unreadable or rejected file therefore leaves both this instance and the window
                // unchanged.
                mbSimpleOrExtend = poTemp.mbSimpleOrExtend;
                mbIsCountDownChecked = poTemp.mbIsCountDownChecked;
                miSliderCountDown = poTemp.miSliderCountDown; 
                miSliderSpeedSimple = poTemp.miSliderSpeedSimple; 
                mbIsSimpleTimeChecked = poTemp.mbIsSimpleTimeChecked; 
                miSliderSimpleTimer = poTemp.miSliderSimpleTimer; 
                miSliderSpeedExtendStart = poTemp.miSliderSpeedExtendStart; 
                miSliderSpeedExtendFinish = poTemp.miSliderSpeedExtendFinish; 
                miSliderStepPart = poTemp.miSliderStepPart; 
                mbStepOrPart = poTemp.mbStepOrPart; 
                miSliderTimeHit = poTemp.miSliderTimeHit; 
                mbTimeOrHit = poTemp.mbTimeOrHit; 
                mbSliderRepeatLoop = poTemp.mbSliderRepeatLoop; 
                mbIsRepeatLoopChecked = poTemp.mbIsRepeatLoopChecked; 
                mbRepeatOrLoop = poTemp.mbRepeatOrLoop;
                // The new values reach the window only through this call.
                ActivatePreset();
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }



        /// <summary>
        /// Reapplies the values captured when this object was built, with no file involved.
        /// </summary>
        public void LoadPreset()
        {
            try
            {
                ActivatePreset();
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }



        public void SavePreset(string fileName)
        {
            try
            {
                // FileMode.Create replaces any existing file of that name, and otherwise makes a
                // new one.
                System.IO.FileStream fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // Writes this whole object except the window reference.
                bf.Serialize(fileStream, this);
                fileStream.Close();
            }
             catch (Exception exception)
             {
                 Logger.Log(exception);
             }
         }



        // Only allows the preset type itself to be read from a preset file.
        sealed class PresetBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Matches only on the full type name and ignores the assembly name. For example, a
            /// file naming WPFMetronom.PresetObj maps to this type, while any other name throws a
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(PresetObj).FullName)
                    return typeof(PresetObj);
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in preset file: " + typeName);
            }
        }

    }
}
