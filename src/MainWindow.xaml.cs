/*
 * Runs a WPF metronome window that clicks at a chosen tempo. In simple mode the tempo is fixed,
 * optionally bounded by a timer slider; in extended mode the tempo walks from a start to a finish
 * value in steps or parts, each tempo held for some seconds or beats, with the walk repeated or
 * looped. Start raises miPlayId and launches a background thread that runs an optional click
 * countdown and then DescretePlay, which reads the controls through their Dispatcher and spawns
 * Play threads that click through MySoundPlayer until mbPlaying is cleared or they are
 * interrupted. A BackgroundWorker lowers the simple timer slider once per second and ends play
 * when it runs out. The loops compare their own play number with miPlayId through IsPlaying, so
 * threads of a stopped play cannot end a later one. Stop, the worker's completion and the extended
 * branches end play through EndGame, which resets the Start button, calls LoadPreset on the
 * PresetObj made at Start and re-enables the controls of the current mode.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading;

namespace WPFMetronom
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // vaiables for control
        private bool mbPlaying;
        /// <summary>
        /// Raised on every Start. Each play thread keeps the number its play began with and stops
        /// once it no longer matches, so a thread still asleep when Stop and a new Start set
        /// mbPlaying true again does not run on beside the new play.
        /// </summary>
        private int miPlayId;
        /// <summary>
        /// Set in the constructor only after InitializeComponent returns; every checkbox, radio
        /// button and slider handler below does nothing while it is false, so any of their events
        /// raised before that point leave the flags and enabled states alone.
        /// </summary>
        private bool mbFormLoad;

        /// <summary>
        /// Mode flags for extended play, with true meaning Step, Time and Repeat. The click
        /// handlers flip each one together with its button caption; DescretePlay reads the first
        /// two from its background thread to pick one of four branches, and reads mbRepeatOrLoop at
        /// the end of every pass.
        /// </summary>
        private bool mbStepOrPart = true; 
        private bool mbTimeOrHit = true;
        private bool mbRepeatOrLoop = true;

        // variables for presets
        private bool mbSimpleOrExtend;
        /// <summary>
        /// Relative default path used by Save until Load or Save As replaces it with the path
        /// chosen in a dialog; a relative path resolves against the process's current directory.
        /// </summary>
        private string msFileNameToSavePreset = "preset.prob";

        //thread for counter
        Thread mtThreadPlayer;

        // worker for redrawing slider
        private BackgroundWorker moWorker;
        /// <summary>
        /// Set by worker_DoWork from the worker's argument and lowered by worker_Changed on each
        /// progress report, so it names the slider the running timer counts down.
        /// </summary>
        private Slider moCurrentSlider;

        //object for sound playing
        private MySoundPlayer moSoundPlayer;

        /// <summary>
        /// Replaced by a new PresetObj built from this window at each Start, Save and Save As;
        /// EndGame calls LoadPreset on whichever instance is current when play ends, and Load reads
        /// a file through it.
        /// </summary>
        private PresetObj moPresetObj;

        //properties
        public bool SimpleOrExtend
        {
            get
            {
                return mbSimpleOrExtend;
            }
            set
            {
                mbSimpleOrExtend = value;
            }
        }
        /// <summary>
        /// StepOrPart, TimeOrHit and RepeatOrLoop only set their fields; the button captions and
        /// the repeat slider's enabled state, which the click handlers keep in step with these
        /// flags, are not updated, so a caller setting them directly leaves the controls showing
        /// the old mode.
        /// </summary>
        public bool StepOrPart
        {
            get
            {
                return mbStepOrPart;
            }
            set
            {
                mbStepOrPart = value;
            }
        }
        public bool TimeOrHit
        {
            get
            {
                return mbTimeOrHit;
            }
            set
            {
                mbTimeOrHit = value;
            }
        }
        public bool RepeatOrLoop
        {
            get
            {
                return mbRepeatOrLoop;
            }
            set
            {
                mbRepeatOrLoop = value;
            }
        }
        public string FileNameToSavePreset
        {
            get
            {
                return msFileNameToSavePreset;
            }
            set
            {
                msFileNameToSavePreset = value;
            }
        }



        /// <summary>
        /// Order matters here: controls must exist before mbFormLoad lets their handlers act, and
        /// the worker and PresetObj must exist before anything can start play.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();

                mbFormLoad = true;

                //init thread worker
                WorkerInit();

                moPresetObj = new PresetObj(this);

                this.moSoundPlayer = new MySoundPlayer();

                // mbSimpleOrExtend is still false at this point, so ReverseRadioButton checks the
                // Simple button and sets the flag true, making simple mode the starting mode; it
                // runs after mbFormLoad is set, so Checked handlers that fire here are not
                // skipped.
                ReverseRadioButton();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                // The bare throw rethrows the same exception with its stack trace intact, so a
                // failure while building the window still reaches the caller after being logged.
                throw;
            }
           

        }

        #region Thread_Worker

        /// <summary>
        /// Must run before any Start, since the timed simple path, Stop and worker_Changed all use
        /// moWorker.
        /// </summary>
        private void WorkerInit()
        {
            moWorker = new BackgroundWorker();

            // Without this, the CancelAsync calls from Stop and worker_Changed would throw
            // InvalidOperationException.
            moWorker.WorkerSupportsCancellation = true;

            moWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
            moWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // Likewise, ReportProgress in worker_DoWork would throw InvalidOperationException
            // without this flag.
            moWorker.WorkerReportsProgress = true;
            moWorker.ProgressChanged += new ProgressChangedEventHandler(worker_Changed);


        }

        #endregion 

        #region EventHandler

        /// <summary>
        /// Empties the explicit Ticks collection of each of the eight sliders, leaving any tick
        /// marks to the sliders' other tick settings.
        /// </summary>
        private void PaintDescreteScalesForSliders()
        {
            sliderCountdown.Ticks.Clear();
            sliderStepPart.Ticks.Clear();
            sliderRepeatLoop.Ticks.Clear();
            sliderTimeHit.Ticks.Clear();
            sliderSpeedSimple.Ticks.Clear();
            sliderSimpleTimer.Ticks.Clear();
            sliderSpeedExtendStart.Ticks.Clear();
            sliderSpeedExtendFinish.Ticks.Clear();
        }

        /// <summary>
        /// Records simple mode and swaps the enabled control groups; ShowAll and EndGame's path
        /// also reach this logic, ShowAll by calling it directly with a new RoutedEventArgs, which
        /// is why it reads no event data.
        /// </summary>
        private void radioButtonSimple_Checked(object sender, RoutedEventArgs e)
        {
            if (mbFormLoad)
            {
                mbSimpleOrExtend = true;

                ShowSimple();
            }

        }

        /// <summary>
        /// Counterpart of radioButtonSimple_Checked; clearing mbSimpleOrExtend is what later makes
        /// ShowAll and EndGame restore the extended groups instead of the simple ones.
        /// </summary>
        private void radioButtonExtended_Checked(object sender, RoutedEventArgs e)
        {
            if (mbFormLoad)
            {
                mbSimpleOrExtend = false;

                ShowExtend();
            }
        }

        /// <summary>
        /// Toggles how the tempo steps in extended play: in Step mode sliderStepPart is the bpm
        /// increment itself, in Part mode DescretePlay divides the start-to-finish distance by it.
        /// The caption shows the mode now selected: Шаг while the flag is true, Часть once it is
        /// false.
        /// </summary>
        private void buttonStepPart_Click(object sender, RoutedEventArgs e)
        {
            if (mbStepOrPart)
            {
                buttonStepPart.Content = "Часть";
                mbStepOrPart = false;
            }
            else
            {
                buttonStepPart.Content = "Шаг";
                mbStepOrPart = true;
            }

          }

        /// <summary>
        /// Chooses how long each tempo lasts in extended play: while true, sliderTimeHit counts
        /// one-second sleeps; while false, it counts beats, each sleeping 60000/tempo ms.
        /// </summary>
        private void buttonTimeHit_Click(object sender, RoutedEventArgs e)
        {
            if (mbTimeOrHit)
            {
                buttonTimeHit.Content = "Удар";
                mbTimeOrHit = false;
            }
            else
            {
                buttonTimeHit.Content = "Время";
                mbTimeOrHit = true;
            }

        }

        /// <summary>
        /// In loop mode the repeat count no longer matters, so its slider is disabled; DescretePlay
        /// then restores the counter after every pass instead of counting it down to -1.
        /// </summary>
        private void buttonRepeatLoop_Click(object sender, RoutedEventArgs e)
        {
            if (mbRepeatOrLoop)
            {
                buttonRepeatLoop.Content = "Зациклить";
                this.sliderRepeatLoop.IsEnabled = false;
                this.mbRepeatOrLoop = false;
            }
            else
            {
                buttonRepeatLoop.Content = "Повторить";
                this.sliderRepeatLoop.IsEnabled = true;
                this.mbRepeatOrLoop = true;
            }
        }
        #endregion EventHandler
        
        /// <summary>
        /// Start and Stop share this button, chosen by mbPlaying. Play runs on background threads
        /// so the sleeps in the countdown and play loops never block the UI thread, and those
        /// threads reach controls only through Dispatcher.Invoke.
        /// </summary>
        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
                ThreadStart pps;
                ThreadStart exp;

            try
            {
                if (!mbPlaying)//if play is stoped than start game
                {
                    mbPlaying = true;
                    int playId = ++miPlayId;
                    // The caption changes here at once; DescretePlay sets the same caption again
                    // from its own thread.
                    this.buttonStart.Content = "Стоп";

                    // A fresh PresetObj is built from the window before any play loop moves the
                    // sliders; EndGame later calls LoadPreset on this instance.
                    this.moPresetObj = new PresetObj(this);

                    // Locks every setting while play runs, since the play threads read some
                    // controls again after starting and write progress into the sliders.
                    HideAll();

                    

                    // IsChecked is a nullable bool and .Value throws InvalidOperationException
                    // when it is null, which only a three-state checkbox can produce.
                    if (checkBoxCountdown.IsChecked.Value)//check on count down in future
                    {
                        // The countdown thread goes straight on into DescretePlay on the same
                        // thread once the count reaches zero.
                        pps = () => { CountdownPrePlay(playId); };

                        Thread th = new Thread(pps);

                        // Background threads do not keep the process alive, so ending the
                        // application ends any play still running.
                        th.IsBackground = true;
                        th.Start();
                    }
                    else
                    {
                        //start player
                        exp = () => { DescretePlay(playId); };

                        Thread th = new Thread(exp);

                        th.IsBackground = true;
                        th.Start();
                    }
                    
                }
                else//else stop game
                {

                    // Cleared first so every loop polling IsPlaying or mbPlaying sees the stop
                    // before the controls are restored.
                    mbPlaying = false;

                    this.ShowAll();

                    // show all control

                    EndGame();

                    // Join(0) returns at once and does not wait for the player thread to finish.
                    // Only simple play sets the player thread, so it may still be null here.
                    mtThreadPlayer?.Join(0);
                    // Requests cancellation of the timer worker; its loop notices at the next
                    // check, which comes within about a second because of its one-second sleep.
                    moWorker.CancelAsync();
                }

            }
            catch(Exception ex)
            {
                Logger.Log(ex);
            }
        }


        /// <summary>
        /// ShowAll and HideAll must be a opposite
        /// </summary>
        private void HideAll()
        {
            // The radio buttons are turned off here and back on in ShowAll and EndGame, so the
            // mode cannot change under a running play.
            this.radioButtonSimple.IsEnabled = false;
            this.radioButtonExtended.IsEnabled = false;

            // Each Set...Deactivated call disables one control group: its slider, its value label
            // and the checkbox or button that governs it.
            SetCountDownDeactivated();
            SetSpeedSimpleDeactivated();
            SetSimpleTimeDeactivated();
            SetSpeedExtendStartDeactivated();
            SetSpeedExtendFinishDeactivated();
            SetStepPartDeactivated();
            SetTimeHitDeactivated();
            SetRepeatLoopDeactivated();
        }

        /// <summary>
        /// Calls the Checked handler directly instead of setting IsChecked, so the matching groups
        /// are re-enabled even though the radio button's checked state has not changed.
        /// </summary>
        private void ShowAll()
        {
            this.radioButtonSimple.IsEnabled = true;
            this.radioButtonExtended.IsEnabled = true;

            if (this.mbSimpleOrExtend)
            {
                radioButtonSimple_Checked(this, new RoutedEventArgs());
            }
            else
            {
                radioButtonExtended_Checked(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Enables only the simple speed and timer groups and disables every extended group; the
        /// countdown group is left as it is.
        /// </summary>
        private void ShowSimple()
        {
            SetSpeedSimpleActivated();
            SetSimpleTimeActivated();
            SetSpeedExtendStartDeactivated();
            SetSpeedExtendFinishDeactivated();
            SetStepPartDeactivated();
            SetTimeHitDeactivated();
            SetRepeatLoopDeactivated();
        }

        /// <summary>
        /// Mirror of ShowSimple: enables the five extended groups and disables the two simple ones,
        /// again leaving the countdown group alone.
        /// </summary>
        private void ShowExtend()
        {
            SetSpeedExtendStartActivated();
            SetSpeedExtendFinishActivated();
            SetStepPartActivated();
            SetTimeHitActivated();
            SetRepeatLoopActivated();

            SetSpeedSimpleDeactivated();
            SetSimpleTimeDeactivated();
        }

        /// <summary>
        /// Used by HideAll; EndGame undoes it through SetCountDownActivated.
        /// </summary>
        private void SetCountDownDeactivated()
        {
                checkBoxCountdown.IsEnabled = false;
                sliderCountdown.IsEnabled = false;
                labelCountdownUpper.IsEnabled = false;
        }

        /// <summary>
        /// The checkbox and label return in every case, but the slider only while the box is
        /// ticked; nothing here disables the slider, so an unticked box relies on it having been
        /// disabled before.
        /// </summary>
        private void SetCountDownActivated()
        {
                checkBoxCountdown.IsEnabled = true;
                if (checkBoxCountdown.IsChecked.Value)
                {
                    sliderCountdown.IsEnabled = true;

                }
                labelCountdownUpper.IsEnabled = true;
        }

        private void SetSpeedSimpleDeactivated()
        {
            labelSpeedSimple.IsEnabled = false;
            sliderSpeedSimple.IsEnabled = false;
            labelSpeedSimpleUpper.IsEnabled = false;
        }

        private void SetSpeedSimpleActivated()
        {
                labelSpeedSimple.IsEnabled = true;
                sliderSpeedSimple.IsEnabled = true;
                labelSpeedSimpleUpper.IsEnabled = true;
        }

        private void SetSimpleTimeDeactivated()
        {
            checkBoxSimpleTime.IsEnabled = false;
            sliderSimpleTimer.IsEnabled = false;
            labelSimpleTimerUpper.IsEnabled = false;
        }

        /// <summary>
        /// As with the countdown, the timer slider comes back only while its checkbox is ticked.
        /// </summary>
        private void SetSimpleTimeActivated()
        {
                if (checkBoxSimpleTime.IsChecked.Value)
                {
                    sliderSimpleTimer.IsEnabled = true;

                }

                checkBoxSimpleTime.IsEnabled = true;

                labelSimpleTimerUpper.IsEnabled = true;
        }

        private void SetSpeedExtendStartDeactivated()
        {
            labelSpeedExtendStart.IsEnabled = false;
            sliderSpeedExtendStart.IsEnabled = false;
            labelSpeedExtendStartUpper.IsEnabled = false;
        }

        private void SetSpeedExtendStartActivated()
        {
                labelSpeedExtendStart.IsEnabled = true;
                sliderSpeedExtendStart.IsEnabled = true;
                labelSpeedExtendStartUpper.IsEnabled = true;
        }

        private void SetSpeedExtendFinishDeactivated()
        {
            labelSpeedExtendFinish.IsEnabled = false;
            sliderSpeedExtendFinish.IsEnabled=false;
            labelSpeedExtendFinishUpper.IsEnabled=false;
        }

        private void SetSpeedExtendFinishActivated()
        {
                labelSpeedExtendFinish.IsEnabled = true;
                sliderSpeedExtendFinish.IsEnabled = true;
                labelSpeedExtendFinishUpper.IsEnabled = true;
        }

        private void SetStepPartDeactivated()
        {
            buttonStepPart.IsEnabled = false;
            sliderStepPart.IsEnabled = false;
            labelStepPartUpper.IsEnabled = false;
        }

        private void SetStepPartActivated()
        {
                buttonStepPart.IsEnabled = true;

                sliderStepPart.IsEnabled = true;
                labelStepPartUpper.IsEnabled = true;
        }

        private void SetTimeHitDeactivated()
        {
            buttonTimeHit.IsEnabled = false;
            sliderTimeHit.IsEnabled = false;
            labelTimeHitUpper.IsEnabled = false;
        }

        private void SetTimeHitActivated()
        {
                buttonTimeHit.IsEnabled = true;

                sliderTimeHit.IsEnabled = true;
                labelTimeHitUpper.IsEnabled = true;
        }

        /// <summary>
        /// Disables all four repeat controls including the checkbox itself;
        /// checkBoxRepeatLoop_Unchecked turns the checkbox back on afterwards so it can be ticked
        /// again.
        /// </summary>
        private void SetRepeatLoopDeactivated()
        {
            this.checkBoxRepeatLoop.IsEnabled = false;
            this.buttonRepeatLoop.IsEnabled = false;
            this.sliderRepeatLoop.IsEnabled = false;
            this.labelRepeatLoopUpper.IsEnabled = false;
        }

        /// <summary>
        /// Only the checkbox is always re-enabled. With it ticked, the mode button comes back, and
        /// the slider and count label only in Repeat mode, while Loop mode keeps the slider off.
        /// With it unticked, the other three keep whatever state they were left in.
        /// </summary>
        private void SetRepeatLoopActivated()
        {
                this.checkBoxRepeatLoop.IsEnabled = true;

                if (this.checkBoxRepeatLoop.IsChecked.Value)
                {
                    if (this.mbRepeatOrLoop)
                    {
                        this.sliderRepeatLoop.IsEnabled = true;
                        this.labelRepeatLoopUpper.IsEnabled = true;
                    }
                    else
                    {
                        this.sliderRepeatLoop.IsEnabled = false;
                    }

                    this.buttonRepeatLoop.IsEnabled = true;
                }
        }



        /// <summary>
        /// Brings back the repeat controls now the box is ticked, with the slider following Repeat
        /// or Loop mode.
        /// </summary>
        private void checkBoxRepeatLoop_Checked(object sender, RoutedEventArgs e)
        {
            if (this.mbFormLoad)
            {
                SetRepeatLoopActivated();
                this.buttonRepeatLoop.IsEnabled = true;
            }
        }

        /// <summary>
        /// Disables the whole group, then turns the checkbox back on, since the user must be able
        /// to tick it again.
        /// </summary>
        private void checkBoxRepeatLoop_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.mbFormLoad)
            {
                SetRepeatLoopDeactivated();
                this.checkBoxRepeatLoop.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs when the checkbox is unloaded and disables its slider and count label the same way
        /// unticking does.
        /// </summary>
        private void checkBoxCountdown_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mbFormLoad)
            {
                this.sliderCountdown.IsEnabled = false;
                this.labelCountdownUpper.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only the slider and label follow the box; the box itself stays enabled.
        /// </summary>
        private void checkBoxCountdown_Checked(object sender, RoutedEventArgs e)
        {
            if (mbFormLoad)
            {
                this.sliderCountdown.IsEnabled = true;
                this.labelCountdownUpper.IsEnabled = true;
            }
        }

        private void checkBoxCountdown_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mbFormLoad)
            {
                this.sliderCountdown.IsEnabled = false;
                this.labelCountdownUpper.IsEnabled = false;
            }
        }

        private void checkBoxSimpleTime_Checked(object sender, RoutedEventArgs e)
        {
            if (mbFormLoad)
            {
                this.sliderSimpleTimer.IsEnabled = true;
                this.labelSimpleTimerUpper.IsEnabled = true;
            }
        }

        private void checkBoxSimpleTime_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mbFormLoad)
            {
                this.sliderSimpleTimer.IsEnabled = false;
                this.labelSimpleTimerUpper.IsEnabled = false;
            }
        }

        /// <summary>
        /// Snaps the slider to whole numbers and shows that number in its label. Setting Value to
        /// the rounded number raises ValueChanged once more, but that second pass finds it already
        /// whole and its assignment leaves Value unchanged, so no further event follows: 7.6 shows
        /// 8 and becomes 8. Math.Round rounds halves to the even neighbour, so 2.5 becomes 2.
        /// </summary>
        private void sliderCountdown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelCountdownUpper.Content = Math.Round(this.sliderCountdown.Value);
                this.sliderCountdown.Value = Math.Round(this.sliderCountdown.Value);
            }
        }

        /// <summary>
        /// Same whole-number snapping for the simple tempo in bpm, which Play turns into a
        /// 60000/speed ms interval.
        /// </summary>
        private void sliderSpeedSimple_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelSpeedSimpleUpper.Content = Math.Round(this.sliderSpeedSimple.Value);
                this.sliderSpeedSimple.Value = Math.Round(this.sliderSpeedSimple.Value);
            }
        }

        /// <summary>
        /// Same snapping for the simple timer; worker_DoWork reads this value as whole seconds and
        /// worker_Changed lowers it by 1 each second.
        /// </summary>
        private void sliderSimpleTimer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelSimpleTimerUpper.Content = Math.Round(this.sliderSimpleTimer.Value);
                this.sliderSimpleTimer.Value = Math.Round(this.sliderSimpleTimer.Value);
            }
        }

        /// <summary>
        /// Same snapping; during extended play the loops also write each current tempo into this
        /// slider.
        /// </summary>
        private void sliderSpeedExtendStart_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelSpeedExtendStartUpper.Content = Math.Round(this.sliderSpeedExtendStart.Value);
                this.sliderSpeedExtendStart.Value = Math.Round(this.sliderSpeedExtendStart.Value);
            }
        }

        /// <summary>
        /// Same snapping for the finish tempo, which bounds the tempo walk.
        /// </summary>
        private void sliderSpeedExtendFinish_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelSpeedExtendFinishUpper.Content = Math.Round(this.sliderSpeedExtendFinish.Value);
                this.sliderSpeedExtendFinish.Value = Math.Round(this.sliderSpeedExtendFinish.Value);
            }
        }

        /// <summary>
        /// Same snapping for the step increment or the part count, depending on mbStepOrPart.
        /// </summary>
        private void sliderStepPart_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelStepPartUpper.Content = Math.Round(this.sliderStepPart.Value);
                this.sliderStepPart.Value = Math.Round(this.sliderStepPart.Value);
            }
        }

        /// <summary>
        /// Same snapping; during extended play this slider is reset to the duration at each tempo
        /// and lowered by 1 per second or per beat.
        /// </summary>
        private void sliderTimeHit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelTimeHitUpper.Content = Math.Round(this.sliderTimeHit.Value);
                this.sliderTimeHit.Value = Math.Round(this.sliderTimeHit.Value);
            }
        }

        /// <summary>
        /// Same snapping; the extended loops write the passes left into this slider at the start of
        /// each pass.
        /// </summary>
        private void sliderRepeatLoop_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mbFormLoad)
            {
                this.labelRepeatLoopUpper.Content = Math.Round(this.sliderRepeatLoop.Value);
                this.sliderRepeatLoop.Value = Math.Round(this.sliderRepeatLoop.Value);
            }
        }



        #region Worker_function

        /// <summary>
        /// Runs on a thread-pool thread started by RunWorkerAsync, with sliderSimpleTimer as its
        /// argument. It lowers the timer by one per second through progress reports and ends play
        /// when the count runs out, unless Stop or a newer play has taken over.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Read at entry, after buttonStart_Click has already raised miPlayId for this play,
            // and returned through e.Result so RunWorkerCompleted can tell whether this run still
            // belongs to the current play.
            int playId = miPlayId;
            e.Result = playId;
            // A cancellation already requested at entry goes straight to the else branch below.
            if (!moWorker.CancellationPending)
            {
                try
                {
                    Slider slider = (Slider)e.Argument;

                    // Published for worker_Changed, which lowers this slider rather than using the
                    // reported number.
                    moCurrentSlider = slider;

                        // get simple timer sliter's current value
                        int length = 0;

                        // Slider.Value must be read on the UI thread; Invoke blocks until the
                        // delegate has run, so length is set once it returns.
                        slider.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate
                            {
                                length = (int)slider.Value;
                            });

                        int i = length;

                        // Example: with the timer at 30, the loop runs 30 times, reporting 29 down
                        // to 0 and sleeping a second after each, so play lasts about 30 seconds;
                        // each report makes worker_Changed lower the slider by one, taking it from
                        // 30 to 0 in step.
                        while (i > 0 && IsPlaying(playId))
                        {
                            if (moWorker.CancellationPending == true)
                            {
                                break;
                            }
                            else
                            {
                                // report progress to worker_Changed
                                i--;
                                moWorker.ReportProgress(i);
                                Thread.Sleep(1000);


                            }
                        }
                }
                catch(Exception ex)
                {
                    Logger.Log(ex);
                }
                finally
                {
                    // When the timer runs out or fails, play stops. Interrupt wakes mtThreadPlayer
                    // if it is in a sleep or a wait. A play begun since is left running.
                    if (playId == miPlayId)
                    {
                        this.mbPlaying = false;
                        this.mtThreadPlayer.Interrupt();
                    }
                }
            }
            else//if this button was break by cancelation 
            {
                this.mbPlaying = false;
                this.mtThreadPlayer.Interrupt();
            }
        }

        /// <summary>
        /// Handles each ReportProgress. While play is on, it lowers the slider by one through the
        /// slider's Dispatcher, because RunWorkerAsync is called from a play thread and this
        /// handler may run off the UI thread. Once mbPlaying is off, it asks the worker to stop
        /// instead, which the loop sees at its next check.
        /// </summary>
        private void worker_Changed(object sender, ProgressChangedEventArgs e)
        {
            if (mbPlaying)
            {

                moCurrentSlider.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (Action)delegate() // this is a anonymous delegates. action without name
                        {
                            // put progress to current Slider

                            moCurrentSlider.Value -= 1;
                        });
            }
            else// when canceling button has been pressed, then cancel the motion of slider and disable the thread
            {
                moWorker.CancelAsync();
            }


        }

        /// <summary>
        /// Runs when worker_DoWork returns, whether the timer ran out, failed or was cancelled. For
        /// the current play, it resets the caption, clears mbPlaying, wakes the player thread and
        /// leaves the rest of the shutdown to EndGame.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker of an earlier play must not end the play that a new Start has begun.
            if ((int)e.Result != miPlayId)
                return;

            // Marshalled through the button's Dispatcher because the completion event may arrive
            // off the UI thread.
            this.buttonStart.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                this.buttonStart.Content = "Старт";
                            });

            mbPlaying = false;
            this.mtThreadPlayer.Interrupt();
            EndGame();
        }

        #endregion Worker_function

        #region Players

        /// <summary>
        /// Runs on a background thread, started either directly by Start or at the end of the
        /// countdown. It reads the mode from the controls and flags and either starts the simple
        /// player threads or runs one of four extended tempo walks to its end on this thread. The
        /// extended branches finish by calling EndGame with their play number, while the simple
        /// ones return at once and leave the end of play to Stop or the timer worker.
        /// </summary>
        private void DescretePlay(int playId)//start player
        {
            //change output on the button StartOfForm
            this.buttonStart.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                this.buttonStart.Content = "Стоп";
                            });

            try
            {
                #region Simple_playing

                bool isSimpleCheck = false;

                // Reads the checked state on the UI thread, since this method runs on another.
                radioButtonSimple.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)delegate() // this is a anonymous delegates. action without name
                    {
                        isSimpleCheck = this.radioButtonSimple.IsChecked.Value;
                    });

                if (isSimpleCheck)
                {//simple metronom

                    bool isSimpleTime = false;

                    checkBoxSimpleTime.Dispatcher.Invoke(DispatcherPriority.Normal,
                        (Action)delegate() // this is a anonymous delegates. action without name
                        {
                            isSimpleTime = this.checkBoxSimpleTime.IsChecked.Value;
                        });

                    // With the timer box ticked, play is bounded by the worker counting
                    // sliderSimpleTimer down; without it, clicking goes on until Stop.
                    if (isSimpleTime)
                    {
                
                        // with simple timer 
                        int paramSpeed = 0;
                        int paramTime = 0;

                        // get simple speed sliter's current value
                        sliderSpeedSimple.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                paramSpeed = (int)sliderSpeedSimple.Value;
                            });

                        // get simple timer sliter's current value
                        sliderSimpleTimer.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                paramTime = (int)sliderSimpleTimer.Value;
                            });


                        // A worker that Stop cancelled ends within its one-second sleep, and
                        // RunWorkerAsync throws while it is still busy, so this play waits for it
                        // and goes on only if it has not been stopped meanwhile.
                        while (this.moWorker.IsBusy && IsPlaying(playId))
                            Thread.Sleep(10);
                        if (!IsPlaying(playId))
                            return;

                        // Play(speed, time) only starts another thread running Play(speed) and
                        // returns, so mtThreadPlayer ends almost at once and the clicks come from
                        // that inner thread.
                        ThreadStart ps = () => { Play( paramSpeed, paramTime); };

                        // mtThreadPlayer is the thread Stop joins and the worker and its
                        // completion handler interrupt; only the simple branches assign it.
                        mtThreadPlayer = new Thread(ps);

                        mtThreadPlayer.IsBackground = true;
                        mtThreadPlayer.Start();

                        // Started after the player so the timer counts down while clicks play;
                        // passing the timer slider tells worker_DoWork which slider to read and
                        // lower.
                        this.moWorker.RunWorkerAsync(this.sliderSimpleTimer);
                    }
                    else
                    {
                        //if only simple
                        int param = 0;
                        sliderSpeedSimple.Dispatcher.Invoke(DispatcherPriority.Normal,
                        (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                param = (int)sliderSpeedSimple.Value;
                            });

                        // Untimed simple play: Play(param) runs on mtThreadPlayer itself and
                        // clicks until Stop clears mbPlaying or a new Start raises miPlayId.
                        ThreadStart ps = () => { Play(param); };

                        mtThreadPlayer = new Thread(ps);
                        mtThreadPlayer.IsBackground = true;
                        mtThreadPlayer.Start();
                    }
                }
                #endregion Simple_playing
                #region Extended_playing
                else
                {//extend metronom
                    #region Step
                    // mbStepOrPart and mbTimeOrHit are read directly from this thread; HideAll has
                    // disabled their buttons, so the click handlers cannot change them while play
                    // runs.
                    if (this.mbStepOrPart)
                    {
                        if (this.mbTimeOrHit)//step by timer
                        {
                            #region Step, Timer
                            // Step by time: the tempo moves by the step slider's value, and each
                            // tempo lasts sliderTimeHit seconds.
                            try
                            {
                                ThreadStart pps;

                                int r = 0;

                                // get start speed
                                int time = 0;
                                int startSpeed = 0;
                                int finishSpeed = 0;
                                int change = 0;

                                // get speed sliter's current value
                                startSpeed = this.ReturnSliderValue(sliderSpeedExtendStart);
                                finishSpeed = this.ReturnSliderValue(sliderSpeedExtendFinish);
                                change = this.ReturnSliderValue(this.sliderStepPart);

                                time = this.ReturnSliderValue(this.sliderTimeHit);

                                r = this.ReturnSliderValue(this.sliderRepeatLoop);
                                // repeatCount keeps the original count, because r is lowered each
                                // pass and must be restored in Loop mode or when the repeat box is
                                // unticked.
                                int repeatCount = r;
                                // Example with the repeat box ticked in Repeat mode and the repeat
                                // slider at 2: passes begin with r at 2, 1 and 0, then r becomes
                                // -1 and the loop breaks, giving three passes in all.
                                do
                                {
                                    // Shows the passes left in the repeat slider before each pass
                                    // starts.
                                    sliderRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                this.sliderRepeatLoop.Value = r;
                                            }

                                                 );

                                    this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                             (Action)delegate() // this is a anonymous delegates. action without name
                                             {
                                                 this.sliderTimeHit.Value = time;
                                             }
                                                  );




                                    // Reset so the first tempo of this pass builds a fresh
                                    // delegate; later tempos of the pass reuse it.
                                    pps = null;

                                    // The bounds keep s between the two tempos in whichever order
                                    // they are set. Example: start 60, finish 100 and step 10 play
                                    // 60, 70, 80, 90 and 100; after a Loop swap, start 100, finish
                                    // 60 and step -10 walk back down through the same tempos.
                                    for (int s = startSpeed; s <= Math.Max(startSpeed, finishSpeed) && s >= Math.Min(startSpeed, finishSpeed) && IsPlaying(playId); s += change)
                                    {
                                        if (pps == null)
                                        {
                                            pps = () => { Play(s); };
                                        }
                                        // Each tempo gets its own clicking thread, which plays
                                        // until it is interrupted below or play stops.
                                        Thread th = new Thread(pps);
                                        th.IsBackground = true;
                                        th.Start();

                                        // Writing each tempo into the start slider shows the tempo
                                        // now playing.
                                        this.sliderSpeedExtendStart.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                this.sliderSpeedExtendStart.Value = s;
                                            }

                                                 );

                                        this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                this.sliderTimeHit.Value = time;
                                            }
                                                 );

                                        // Counts from time down to 0 inclusive, so a duration of
                                        // 10 gives 11 one-second sleeps, and checks IsPlaying
                                        // before each so a Stop is seen within about a second.
                                        for (int hit = time; hit >= 0 && IsPlaying(playId); hit--)
                                        {

                                            this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                            (Action)delegate() // this is a anonymous delegates. action without name
                                                            {
                                                                // put progress to current Slider

                                                                this.sliderTimeHit.Value -= 1;
                                                            }
                                                 );

                                            Thread.Sleep(1000);
                                        }

                                        // Interrupt wakes this tempo's Play thread from its sleep;
                                        // the ThreadInterruptedException ends that thread's loop
                                        // through Play's catch before the next tempo's thread
                                        // starts.
                                        th.Interrupt();
                                    }

                                    // The repeat box is read again on the UI thread at the end of
                                    // each pass.
                                    bool isBoxRepeatLoop = false;

                                    checkBoxRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                isBoxRepeatLoop = this.checkBoxRepeatLoop.IsChecked.Value;
                                            }
                                        );

                                    // Ticked: Repeat mode counts r down and stops after the last
                                    // pass, while Loop mode restores r and reverses the walk.
                                    // Unticked: r is restored every pass, so passes continue until
                                    // Stop.
                                    if (isBoxRepeatLoop)
                                    {
                                        r--;

                                        if (mbRepeatOrLoop)
                                        {

                                            if (r == -1)
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Swapping start and finish and negating change makes
                                            // the next pass walk the tempos in the opposite
                                            // direction.
                                            r = repeatCount;

                                            int sw = finishSpeed;
                                            finishSpeed = startSpeed;
                                            startSpeed = sw;
                                            change = -1 * change;
                                        }
                                    }
                                    else
                                    {
                                        r = repeatCount;
                                    }

                                } while (r != -1 && IsPlaying(playId));

                                // The saved settings are restored and the controls re-enabled,
                                // whether the passes ended by repeat count or by Stop, unless a
                                // new Start has begun another play since.
                                EndGame(playId);
                            }
                            catch (Exception ex)
                            {
                                EndGame(playId);
                                Logger.Log(ex);
                            }
                            #endregion Step, Timer
                        }
                        else //step not by time but by hit
                        {
                            #region Step by hit
                            // Step by hit: the same as the timed Step branch, except that each
                            // tempo lasts sliderTimeHit beats instead of seconds and the walk only
                            // rises from start to finish.
                            try
                            {

                                ThreadStart pps;

                                int r = 0;

                                // get start speed
                                int hit = 0;
                                int startSpeed = 0;
                                int finishSpeed = 0;
                                int change = 0;

                                // get speed sliter's current value
                                startSpeed = this.ReturnSliderValue(sliderSpeedExtendStart);
                                finishSpeed = this.ReturnSliderValue(sliderSpeedExtendFinish);
                                change = this.ReturnSliderValue(this.sliderStepPart);

                                hit = this.ReturnSliderValue(this.sliderTimeHit);

                                r = this.ReturnSliderValue(this.sliderRepeatLoop);
                                int repeatCount = r;
                                do
                                {
                                    sliderRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                this.sliderRepeatLoop.Value = r;
                                            }

                                                 );

                                    this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                             (Action)delegate() // this is a anonymous delegates. action without name
                                             {
                                                 this.sliderTimeHit.Value = hit;
                                             }
                                                  );




                                    pps = null;

                                    // Unlike the timed Step branch, only the upper bound is
                                    // tested, so the walk runs upward; a start above the finish
                                    // plays no tempo in the pass.
                                    for (int s = startSpeed; s <= finishSpeed && IsPlaying(playId); s += change)
                                    {
                                        if (pps == null)
                                        {
                                            pps = () => { Play( s); };
                                        }
                                        Thread th = new Thread(pps);
                                        th.IsBackground = true;
                                        th.Start();

                                        this.sliderSpeedExtendStart.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                this.sliderSpeedExtendStart.Value = s;
                                            }

                                                 );

                                        this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                this.sliderTimeHit.Value = hit;
                                            }
                                                 );

                                        for (int h = hit; h >= 0 && IsPlaying(playId); h--)
                                        {

                                            this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                            (Action)delegate() // this is a anonymous delegates. action without name
                                                            {
                                                                // put progress to current Slider

                                                                this.sliderTimeHit.Value -= 1;
                                                            }
                                                 );

                                            // One beat at the current tempo: 120 bpm sleeps
                                            // 60000/120 = 500 ms, so a count of 8, taken from 8
                                            // down to 0, lasts 9 beats, or about 4.5 seconds.
                                            Thread.Sleep(60000 / s);
                                        }

                                        th.Interrupt();
                                    }

                                    bool isBoxRepeatLoop = false;

                                    checkBoxRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            (Action)delegate() // this is a anonymous delegates. action without name
                                            {
                                                isBoxRepeatLoop = this.checkBoxRepeatLoop.IsChecked.Value;
                                            }
                                        );

                                    if (isBoxRepeatLoop)
                                    {
                                        r--;

                                        if (mbRepeatOrLoop)
                                        {

                                            if (r == -1)
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Loop mode here just restores r and walks upward
                                            // again from the start tempo, without the reversal of
                                            // the timed Step branch.
                                            r = repeatCount;
                                        }
                                    }
                                    else
                                    {
                                        r = repeatCount;
                                    }

                                } while (r != -1 && IsPlaying(playId));

                                EndGame(playId);
                            }
                            catch (Exception ex)
                            {
                                EndGame(playId);
                                Logger.Log(ex);
                            }
                            #endregion
                        }
                    }
                    #endregion
                    #region Part
                    else
                    {
                        if (this.mbTimeOrHit)
                        {
                                #region Part, Timer
                                // Part by time: the step slider counts parts, which are converted
                                // below into a tempo increment, and each tempo lasts sliderTimeHit
                                // seconds.
                                try
                                {

                                    ThreadStart pps;

                                    int r = 0;

                                    // get start speed
                                    int time = 0;
                                    int startSpeed = 0;
                                    int finishSpeed = 0;
                                    int change = 0;

                                    // get speed sliter's current value
                                    startSpeed = this.ReturnSliderValue(sliderSpeedExtendStart);
                                    finishSpeed = this.ReturnSliderValue(sliderSpeedExtendFinish);
                                    change = this.ReturnSliderValue(this.sliderStepPart);
                                    // This turns a number of parts into a tempo increment using
                                    // integer division. For example, 60 to 120 in 5 parts gives
                                    // |120-60|/5 = 12 bpm per step, which plays 60, 72, 84, 96,
                                    // 108 and 120. The increment is at least 1, so a range
                                    // narrower than the parts, or equal tempos, still ends.
                                    change = Math.Max(1, Math.Abs(finishSpeed - startSpeed) / change);

                                    time = this.ReturnSliderValue(this.sliderTimeHit);

                                    r = this.ReturnSliderValue(this.sliderRepeatLoop);
                                    int repeatCount = r;
                                    do
                                    {
                                        sliderRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    this.sliderRepeatLoop.Value = r;
                                                }

                                                     );

                                        this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                 (Action)delegate() // this is a anonymous delegates. action without name
                                                 {
                                                     this.sliderTimeHit.Value = time;
                                                 }
                                                      );




                                        pps = null;

                                        // The walk rises from start towards finish by the derived
                                        // increment, testing only the upper bound.
                                        for (int s = startSpeed; s <= finishSpeed && IsPlaying(playId); s += change)
                                        {
                                            if (pps == null)
                                            {
                                                pps = () => { Play(s); };
                                            }
                                            Thread th = new Thread(pps);
                                            th.IsBackground = true;
                                            th.Start();

                                            this.sliderSpeedExtendStart.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    this.sliderSpeedExtendStart.Value = s;
                                                }

                                                     );

                                            this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    this.sliderTimeHit.Value = time;
                                                }
                                                     );

                                            for (int hit = time; hit >= 0 && IsPlaying(playId); hit--)
                                            {

                                                this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                                {
                                                                    // put progress to current Slider

                                                                    this.sliderTimeHit.Value -= 1;
                                                                }
                                                     );

                                                // One second per count, as in the timed Step branch.
                                                Thread.Sleep(1000);
                                            }

                                            th.Interrupt();
                                        }

                                        bool isBoxRepeatLoop = false;

                                        checkBoxRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    isBoxRepeatLoop = this.checkBoxRepeatLoop.IsChecked.Value;
                                                }
                                            );

                                        if (isBoxRepeatLoop)
                                        {
                                            r--;

                                            if (mbRepeatOrLoop)
                                            {

                                                if (r == -1)
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // Loop mode restores r and walks upward again from
                                                // the start tempo.
                                                r = repeatCount;
                                            }
                                        }
                                        else
                                        {
                                            r = repeatCount;
                                        }

                                    } while (r != -1 && IsPlaying(playId));

                                    EndGame(playId);
                                }
                                catch (Exception ex)
                                {
                                    EndGame(playId);
                                    Logger.Log(ex);
                                }
                                #endregion Part, Timer
                        }
                        else//part by hit
                        {
                                #region Part, Hit
                                // Part by hit: the increment comes from the part count as in Part
                                // by time, and each tempo lasts sliderTimeHit beats.
                                try
                                {

                                    ThreadStart pps;

                                    int r = 0;

                                    // get start speed
                                    int hit = 0;
                                    int startSpeed = 0;
                                    int finishSpeed = 0;
                                    int change = 0;

                                    // get speed sliter's current value
                                    startSpeed = this.ReturnSliderValue(sliderSpeedExtendStart);
                                    finishSpeed = this.ReturnSliderValue(sliderSpeedExtendFinish);
                                    change = this.ReturnSliderValue(this.sliderStepPart);
                                    // This uses the same part-to-increment conversion as the timed
                                    // Part mode. For example, 60 to 100 in 3 parts gives 40/3 =
                                    // 13, which plays 60, 73, 86 and 99. The remainder means the
                                    // finish tempo may never be reached exactly. As there, the
                                    // increment is at least 1.
                                    change = Math.Max(1, Math.Abs(finishSpeed - startSpeed) / change);

                                    hit = this.ReturnSliderValue(this.sliderTimeHit);

                                    r = this.ReturnSliderValue(this.sliderRepeatLoop);
                                    int repeatCount = r;
                                    do
                                    {
                                        sliderRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    this.sliderRepeatLoop.Value = r;
                                                }

                                                     );

                                        this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                 (Action)delegate() // this is a anonymous delegates. action without name
                                                 {
                                                     this.sliderTimeHit.Value = hit;
                                                 }
                                                      );




                                        pps = null;

                                        for (int s = startSpeed; s <= finishSpeed && IsPlaying(playId); s += change)
                                        {
                                            if (pps == null)
                                            {
                                                pps = () => { Play( s); };
                                            }
                                            Thread th = new Thread(pps);
                                            th.IsBackground = true;
                                            th.Start();

                                            this.sliderSpeedExtendStart.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    this.sliderSpeedExtendStart.Value = s;
                                                }

                                                     );

                                            this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    this.sliderTimeHit.Value = hit;
                                                }
                                                     );

                                            for (int h = hit; h >= 0 && IsPlaying(playId); h--)
                                            {

                                                this.sliderTimeHit.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                                {
                                                                    // put progress to current Slider

                                                                    this.sliderTimeHit.Value -= 1;
                                                                }
                                                     );

                                                // One beat at tempo s in integer division; for
                                                // example, 73 bpm sleeps 60000/73 = 821 ms.
                                                Thread.Sleep(60000 / s);
                                            }

                                            th.Interrupt();
                                        }

                                        bool isBoxRepeatLoop = false;

                                        checkBoxRepeatLoop.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                (Action)delegate() // this is a anonymous delegates. action without name
                                                {
                                                    isBoxRepeatLoop = this.checkBoxRepeatLoop.IsChecked.Value;
                                                }
                                            );

                                        if (isBoxRepeatLoop)
                                        {
                                            r--;

                                            if (mbRepeatOrLoop)
                                            {

                                                if (r == -1)
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                r = repeatCount;
                                            }
                                        }
                                        else
                                        {
                                            r = repeatCount;
                                        }

                                    } while (r != -1 && IsPlaying(playId));

                                    EndGame(playId);
                                }
                                catch (Exception ex)
                                {
                                    EndGame(playId);
                                    Logger.Log(ex);
                                }

                                #endregion Part, Hit

                        }
                    }



                    #endregion Part
                }
                #endregion Extended
            
            }

            catch (Exception ex)//if exception than show it
            {
                // Catches failures outside the extended branches' own try blocks, such as a
                // Dispatcher call or a thread start in the simple branches; this catch only logs
                // and does not call EndGame.
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Shared shutdown used by Stop, the worker's completion and the extended branches through
        /// EndGame(int), so it may run on the UI thread or a play thread; each UI step goes through
        /// a Dispatcher, and Invoke runs inline when already on the UI thread.
        /// </summary>
        private void EndGame()
        {
            // Cleared before any UI work so clicking threads stop at their next check even if a
            // Dispatcher call below waits.
            this.mbPlaying = false;

            this.buttonStart.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                this.buttonStart.Content = "Старт";   
                            });

            // LoadPreset runs on the PresetObj created at Start, after the play loops have written
            // progress into the sliders.
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                this.moPresetObj.LoadPreset();   
                            });

            // HideAll disabled the countdown group and the mode radio buttons, and ShowSimple and
            // ShowExtend do not touch them, so they are restored here.
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                this.SetCountDownActivated();
                                this.radioButtonExtended.IsEnabled = true;
                                this.radioButtonSimple.IsEnabled = true;
                            });

            // Re-enables the groups of the mode recorded in mbSimpleOrExtend and disables the
            // others.
            if (this.mbSimpleOrExtend)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, 
                                (Action)delegate() 
                                {
                                    this.ShowSimple();
                                });
            }
            else 
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, 
                (Action)delegate() 
                {
                    this.ShowExtend();
                });
            }
        }

        /// <summary>
        /// A play thread ends its play through this, so that an earlier play whose threads wake
        /// after a new Start does not end the new one.
        /// </summary>
        private void EndGame(int playId)
        {
            if (playId == miPlayId)
                EndGame();
        }

        #endregion

        #region Secondary_functional

        /// <summary>
        /// Reads a slider from any thread by marshalling onto its Dispatcher; the cast truncates
        /// toward zero, so 97.9 gives 97, though the ValueChanged handlers normally keep values
        /// whole.
        /// </summary>
        private int ReturnSliderValue(Slider slider)
        {
            int ret = 0;
            slider.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                ret = (int)slider.Value;   
                            });
            return ret;
        }

        /// <summary>
        /// True while play is on and playId is still the number of the current play.
        /// </summary>
        private bool IsPlaying(int playId)
        {
            return mbPlaying && playId == miPlayId;
        }

        /// <summary>
        /// Lowers the given slider by one on its own Dispatcher, so it can be called from any
        /// thread.
        /// </summary>
        private void DecreaseSliderValue(Slider slider)
        {
            slider.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                slider.Value -= 1;
                            });
        }

        /// <summary>
        /// Lowers sliderSimpleTimer by one through its Dispatcher.
        /// </summary>
        private void SliderDecrease(Slider inpSlider)
        {

            this.sliderSimpleTimer.Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)delegate() // this is a anonymous delegates. action without name
                {
                    // put progress to current Slider

                    this.sliderSimpleTimer.Value -= 1;
                }
             );
        }

        /// <summary>
        /// The pre-decrement stores the slider value after it drops by 1, so N seconds give N
        /// clicks once per second. The loop ends when it reads 0 or Stop clears mbPlaying, and
        /// playing then starts on this same thread only if this play is still the current one.
        /// </summary>
        private void CountdownPrePlay(int playId)
        {
            int sliderValue = 0; 
            // работа с CoutDownSliderm => останавливска после его завершения и после этого обращаемся к процедуре Play.
            sliderValue = this.ReturnSliderValue(sliderCountdown);
            while (sliderValue > 0 && IsPlaying(playId))
            {
                sliderCountdown.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)delegate() // this is a anonymous delegates. action without name
                            {
                                // The pre-decrement lowers Value on the UI thread, which raises
                                // the slider's ValueChanged, and hands the new value back to this
                                // thread.
                                sliderValue = (int)--this.sliderCountdown.Value;

                            });

                // One click per count, played from this background thread before the one-second
                // wait.
                this.moSoundPlayer.PlayOnce();
                Thread.Sleep(1000);
            }

            // A Stop during the countdown skips play; otherwise DescretePlay runs on this same
            // thread.
            if (IsPlaying(playId))
                DescretePlay(playId);
        }

        /// <summary>
        /// Starts Play(speedSimple) on a new background thread and returns; in timed simple play,
        /// this is the body of mtThreadPlayer. If the thread cannot be started, the failure is
        /// logged and mbPlaying is cleared.
        /// </summary>
        private void Play(int speedSimple, int time)
        {
            try
            {
                ThreadStart ps = () => { Play(speedSimple); };
                Thread th = new Thread(ps);
                th.IsBackground = true;
                th.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                this.mbPlaying = false;
            }
        }

        /// <summary>
        /// This clicks until mbPlaying is cleared or the thread is interrupted during its sleep.
        /// The interval is 60000/speed ms, so 60 bpm gives 1000 ms. speedSimple must not be 0. The
        /// speed sliders start at 20. The thread takes the play number as it starts, and stops once
        /// a new Start has raised it.
        /// </summary>
        private void Play(int speedSimple)
        {
            int playId = miPlayId;
            try
            {
                while (IsPlaying(playId))
                {
                    this.moSoundPlayer.PlayOnce();
                    // Thread.Sleep is where Interrupt lands: the ThreadInterruptedException it
                    // throws leaves the loop through the catch below, which logs it.
                    Thread.Sleep(60000 / speedSimple);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void Play(int startSpeed, int finishSpeed, bool stepPart, bool timeHit, bool repeatLoop, bool isRepeatLoop)
        {
        }



        /// <summary>
        /// Each theme handler adds its dictionary to the window's merged dictionaries without
        /// removing earlier ones; resource lookup takes the last added dictionary that defines a
        /// key, so the most recent choice wins while the list keeps growing.
        /// </summary>
        private void ThemeBureauBlack(object sender, RoutedEventArgs e)
        {
            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("Themes/BureauBlack.xaml", UriKind.RelativeOrAbsolute) });
        }

        private void ThemeBureauBlue(object sender, RoutedEventArgs e)
        {
             this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("Themes/BureauBlue.xaml", UriKind.RelativeOrAbsolute) });
        }

        private void ThemeExpressionDark(object sender, RoutedEventArgs e)
        {
             this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("Themes/ExpressionDark.xaml", UriKind.RelativeOrAbsolute) });
        }

        private void ThemeExpressionLight(object sender, RoutedEventArgs e)
        {
             this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("Themes/ExpressionLight.xaml", UriKind.RelativeOrAbsolute) });
        }

        private void ThemeShinyBlue(object sender, RoutedEventArgs e)
        {
            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("Themes/ShinyBlue.xaml", UriKind.RelativeOrAbsolute) });
        }

        private void ThemeShinyRed(object sender, RoutedEventArgs e)
        {
             this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("Themes/ShinyRed.xaml", UriKind.RelativeOrAbsolute) });
        }

        private void ThemeWhistlerBlue(object sender, RoutedEventArgs e)
        {
             this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("Themes/WhistlerBlue.xaml", UriKind.RelativeOrAbsolute) });
       
        }

        /// <summary>
        /// Asks for a .prob file; only a confirmed choice, with ShowDialog returning true rather
        /// than false or null, loads it, and the path is kept so a later Save writes back to the
        /// same file.
        /// </summary>
        private void MenuLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog loCommonOpenFileDialog = new Microsoft.Win32.OpenFileDialog();

                loCommonOpenFileDialog.FileName = "preset";
                loCommonOpenFileDialog.DefaultExt = ".prob";
                loCommonOpenFileDialog.Filter = "Metronom preset (.prob)|*.prob";

                Nullable<bool> result = loCommonOpenFileDialog.ShowDialog();

                if (result == true)
                {
                    this.msFileNameToSavePreset = loCommonOpenFileDialog.FileName;
                    // Loading goes through the current PresetObj rather than a fresh one.
                    moPresetObj.LoadPreset(this.msFileNameToSavePreset); 
                    
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
         
        }

        /// <summary>
        /// Builds a fresh PresetObj from the window and writes it to the current path, which stays
        /// preset.prob until Load or Save As sets another; there is no try block here, so a failed
        /// write propagates out of the click handler.
        /// </summary>
        private void MenuSave_Click(object sender, RoutedEventArgs e)
        {
            this.moPresetObj = new PresetObj(this);
            this.moPresetObj.SavePreset(this.msFileNameToSavePreset);
        }

        /// <summary>
        /// Same dialog setup as Load; on OK, the chosen path becomes the current one for later
        /// Saves before the file is written.
        /// </summary>
        private void MenuSaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog loCommonSaveFileDialog = new Microsoft.Win32.SaveFileDialog();

                loCommonSaveFileDialog.FileName = "preset";
                loCommonSaveFileDialog.DefaultExt = ".prob";
                loCommonSaveFileDialog.Filter = "Metronom preset (.prob)|*.prob";

                Nullable<bool> result = loCommonSaveFileDialog.ShowDialog();

                if (result == true)
                {
                    this.moPresetObj = new PresetObj(this);
                    this.msFileNameToSavePreset = loCommonSaveFileDialog.FileName;
                    this.moPresetObj.SavePreset(this.msFileNameToSavePreset);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Any exception raised while closing is logged instead of propagating.
        /// </summary>
        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

        }

        /// <summary>
        /// Shows a fixed message box; any failure is logged.
        /// </summary>
        private void MenuHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBox.Show("About me");
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Flips between the two modes: it checks the radio button of the other mode, clears its
        /// partner and inverts mbSimpleOrExtend. Example: with the flag true, Extended becomes
        /// checked, Simple is cleared and the flag turns false.
        /// </summary>
        public void ReverseRadioButton()
        {
            if (this.mbSimpleOrExtend)
            {

                this.radioButtonExtended.IsChecked = true;
                this.radioButtonSimple.IsChecked = false;

                this.mbSimpleOrExtend = false;
            }
            else
            {
                this.radioButtonSimple.IsChecked = true;
                this.radioButtonExtended.IsChecked = false;

                this.mbSimpleOrExtend = true;
            }
        }

        #endregion

    }
}
