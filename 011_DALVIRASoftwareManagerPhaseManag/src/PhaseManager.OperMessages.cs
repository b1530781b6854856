/*
 * Shows operator messages through the gui artifact. Each call builds a one-window UI description,
 * serializes it to JSON and starts a background task. That task displays the window and waits
 * until a timeout or a release. One cancellation source and one task field link the calls:
 * ReleaseMessage cancels the running task and waits for it to finish before a new message is
 * prepared, then installs a fresh source. When the task ends, cleanup either closes the message
 * form or writes the message pad's last string into the footer's info text box, depending on the
 * message type. A null message produces a history window with an OK button, and that button's ID
 * is returned to the manager.
 */
using System;
using System.Collections.Generic;
using DALVIRA.SoftwareManager.Abstractions;
using DALVIRA.SoftwareManager.PhaseManager;
using Newtonsoft.Json;
using NLog;
using System.Threading.Tasks;
using System.Threading;
using System.Dynamic;
using System.Linq;

namespace DALVIRA.SoftwareManager.PhaseManager
{


    /// <summary>
    /// Registered as the message_service artifact. The gui artifact is fetched once at construction
    /// and cast with as, so every display call depends on that lookup yielding a GUIBuilder.
    /// </summary>
    class Messages : Artifact
    {

        public override string ID => "message_service";
        public override string Type => "main";
        public override string Parameter => "";

        private NLog.Logger Log { get; }
        public override event EventHandler OnArtifactEvent;

        /// <summary>
        /// The footer pad whose runtime type name contains MessageCell. It is looked up again by
        /// each PrepareUIElements, and cleanup reads the pad found by the most recent preparation.
        /// </summary>
        dynamic pad;

        IUniqueSource uniqueSource = new UniqueArranger();
        WindowsList windowsList = new WindowsList();

        private List<string> itemCaptions = new List<string>();
        private List<uint> itemValues = new List<uint>();

        /// <summary>
        /// Shared by ReleaseMessage and the running ShowModal. A cancelled source cannot be reset,
        /// which is why ReleaseMessage replaces it after the task has finished.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        private ManualResetEvent HoldMessageEvent = new ManualResetEvent(false);

        string json;
        GUIBuilder gUIBuilder;

        public Messages(PhaseManager manager) : base(manager)
        {
            Log = LogManager.GetCurrentClassLogger();
            gUIBuilder = manager.RequestArtifact("gui", "main", "") as GUIBuilder;
            uniqueSource = new UniqueArranger();
        }


        [SWManagerMethodAttribute()]
        public void OpenFormMessages( string message, MessageType type, int? timeout = null )
        {

            // An empty timed message is ignored entirely and leaves any current message shown; an
            // empty untimed message still goes through.
            if (message == "" && timeout.HasValue)
                return;

            // The earlier task is cancelled and awaited before the shared window list and JSON are
            // rebuilt, so the old task never sees the new content.
            ReleaseMessage();

            try
            {
                // A failure while building, such as no footer pad matching MessageCell, is logged
                // and no window is shown. The previous message has already been released by then.
                manager.buttonCancelConfigID = PrepareUIElements(message, timeout, timeout.HasValue);
            }
            catch (Exception ex)
            {
                 Log.Error(ex, "Ошибка создания окна");
                 return;
            }


            json = JsonConvert.SerializeObject(windowsList, Newtonsoft.Json.Formatting.Indented);
            // The timeout is passed on to Task.Delay, so it is the display time in milliseconds.
            modalTask = Task.Run( () => ShowModal(timeout, type) );

        }

        private Task modalTask;

        [SWManagerMethodAttribute()]
        public void ReleaseMessage()
        {
            if( modalTask != null)
            {
                // A timed task cancels the source itself when its delay ends, so here cancellation
                // is only requested, and traced, when it is still pending. Wait then blocks the
                // caller until the task's cleanup has run, and any exception from it is discarded.
                if (!cts.Token.IsCancellationRequested)
                {
                    Log.Trace("Закрытие окна Messages");
                    cts.Cancel();
                }
                try
                {
                    Log.Trace("Корректное завершение Messages");
                    modalTask.Wait();
                } catch { }
                cts = new CancellationTokenSource();
                modalTask = null;
                Log.Trace("Закрытие окна Messages УСПЕШНО");
            }

        }

        protected async Task ShowModal(int? timeout, MessageType type)
        {
            try
            {
                cts.Token.ThrowIfCancellationRequested();

                // A plain message type never shows the form: control falls through to the cancel
                // and throw below, so only cleanup runs. Other types show the form and stay in the
                // loop until the source is cancelled.
                if (type != MessageType.message)
                {
                    gUIBuilder.OutputToGUIForm((byte)UIOperation.ShowForm, json, (ushort)UIAction.MessageBox);

                    while (!cts.Token.IsCancellationRequested)
                    {
                        if (timeout.HasValue)
                        {
                            // Either the delay completes and the task cancels the source itself,
                            // or ReleaseMessage cancels first and the delay throws. Both routes
                            // end in the catch. Without a timeout, only cancellation ends the
                            // infinite delay.
                            await Task.Delay(timeout.Value, cts.Token);
                            cts.Cancel();
                            throw new OperationCanceledException();
                        }
                        else
                            await Task.Delay(Timeout.Infinite, cts.Token);
                    }
                }

                cts.Cancel();
                throw new OperationCanceledException();
            }
            catch
            {
                // Every exit, including an error from the GUI call, runs cleanup with the message
                // type.
                await CorrectTaskCancellation(type);
            }
        }

        protected async Task CorrectTaskCancellation( MessageType type )
        {

            Log.Trace("Закрытие окна Messages НАЧАЛО КОРРЕКТНОГО ЗАКРЫТИЯ ОКНА");

            // Non-async types leave the form as is and send a SetText request to the footer's info
            // text box. The script names the pad's ID and its last string, so a pad with ID 7
            // whose last string is Done produces setNewValue(7, "Done"). Only the async type
            // closes the form.
            if ( type!= MessageType.async )
            {
                var content = new Dictionary<(uint, uint), ICollection<object[]>>();
                var objects = new List<object[]>();
                content.Add(
                        ( ((IUnique)manager.ActiveConfiguration.UI.Footer).ID, (uint)UIElement.UI_InfoTextBox),
                        objects
                    );

                objects.Add(
                        new object[] 
                        { 
                            (int)TextBoxEvents.EV_SetText,
                            typeof(string),
                            "setNewValue("+ ((IUnique)(IAdditionalCell)pad).ID +", \"" + (((IAdditionalCell)pad).GetContent(((IAdditionalCell)pad).StringsCount - 1)) + "\")"
                        }
                    );

                gUIBuilder.OutputToGUI("main", (byte)InfoType.Request, content );

            }
            else
                gUIBuilder.OutputToGUIForm((byte)UIOperation.CloseForm, (ushort)UIAction.MessageBox);

            await Task.Delay(1);

            Log.Trace("Закрытие окна Messages ОКОНЧАНИЕ КОРРЕКТНОГО ЗАКРЫТИЯ ОКНА");
        }


        public long PrepareUIElements(string message, int? timeout = null, bool isPopup = false)
        {

            // A null message selects the history view: a 1200 by 900 window listing every pad
            // string plus an OK button. Any other message, including an empty one, gives an
            // 80-high window with a single label, and the result stays 0.
            bool isCaption = (message == null);

            long result = 0;                    //ID кнопки Cancel


            // добавление в Windows окна Messages
            windowsList.Windows.Clear();

            // The list is cleared first, so the serialized description holds exactly this one
            // window.
            windowsList.Windows.Add(new Window(uniqueSource.UniqueID, "Messages"));

            Window window = windowsList.Windows[0];

            if (isCaption)
            {
                window.Width = 1200;
                window.Height = 900;
            }
            else
            {
                window.Height = 80;
            }

            window.IsModal = true;

            //layoutVert
            //добавление элемента интерфейса (LayoutPanel)
            UIElementItem uiElementItemParent = new UIElementItem(uniqueSource.UniqueID, "layoutVert", 0x0000, 0, 24);
            // First takes the earliest match by type name and throws when the footer has no such
            // pad.
            pad = manager.ActiveConfiguration.UI.Footer.Pads.First(pad => pad.GetType().ToString().Contains("MessageCell"));

            if ( !isCaption )
            {
                UIElementItem uiElementButtonCancel = new UIElementItem(uniqueSource.UniqueID, "configLabel", 0x8000, uiElementItemParent.Identificator, 0);
                ((IAdditionalCell)pad).AddContent(message);
                UIElementProperty<string> spCapt = new UIElementProperty<string>(3, "Caption", message, 0x080);
                uiElementButtonCancel.Properties.Add(spCapt);

                uiElementItemParent.Child_IDs.Add(uiElementButtonCancel.Identificator);

                window.Elements.Add(uiElementButtonCancel);

                // Width is 20 per character, capped at 1500: 30 characters give 600, while 90
                // characters would give 1800 and are clipped to 1500.
                window.Width = (message.Length*20 <= 1500) ? message.Length * 20 : 1500;
            }
            else
            {
                UIElementItem uiElarea = new UIElementItem(uniqueSource.UniqueID, "messageScrol", (ushort)UIElement.UI_ConfiguredLayout, uiElementItemParent.Identificator, 16);
                List<byte> scrollSizeg = new List<byte>() { 0x07, 0x05 };
                UIElementProperty<List<byte>> scrol_sizePolicy = new UIElementProperty<List<byte>>(0x81, "SizePolicy", scrollSizeg, 0xFF00);
                uiElarea.Properties.Add(scrol_sizePolicy);
                UIElementItem uiGrlayout = new UIElementItem(uniqueSource.UniqueID, "layoutMessage", 0x0000, uiElarea.Identificator, 0);
                UIElementProperty<bool> up_sample = new UIElementProperty<bool>(108, "BottomSpacer", true, 0x0020 );
                uiGrlayout.Properties.Add(up_sample);
                List<byte> SizeHor = new List<byte>() { 0x07, 0x04 };
                UIElementProperty<List<byte>> up_sizePolicy = new UIElementProperty<List<byte>>(0x81, "SizePolicy", SizeHor, 0xFF00);
                uiGrlayout.Properties.Add(up_sizePolicy);

                // One label per stored string, added from the highest index down to 0. Each
                // label's parent is the inner layout, whose Child_IDs receives the label's ID.
                for (int i = ((IAdditionalCell)pad).StringsCount - 1; i >= 0; i--)
                {
                    UIElementItem uiElLabel1 = new UIElementItem(uniqueSource.UniqueID, "configLabel", 0x8000, uiGrlayout.Identificator, 0);
                    UIElementProperty<string> tmp = new UIElementProperty<string>(3, "Caption", ((IAdditionalCell)pad).GetContent(i), 0x080);
                    uiElLabel1.Properties.Add(tmp);
                    uiGrlayout.Child_IDs.Add(uiElLabel1.Identificator);
                    window.Elements.Add(uiElLabel1);
                }

                uiElarea.Child_IDs.Add(uiGrlayout.Identificator);

                //layoutHor
                UIElementItem uiHorGrlayout = new UIElementItem(uniqueSource.UniqueID, "horLayout", 0x0001, 0, 16);

                UIElementProperty<bool> up_sample1 = new UIElementProperty<bool>(109, "LeftSpacer", true, 0x0020 /*extTypeBool*/);
                UIElementProperty<bool> up_sample2 = new UIElementProperty<bool>(110, "RightSpacer", true, 0x0020 /*extTypeBool*/);
                List<byte> Size = new List<byte>() { 0x07, 0x00 };
                UIElementProperty<List<byte>> SizePolicy = new UIElementProperty<List<byte>>(0x81, "SizePolicy", Size, 0xFF00);
                uiHorGrlayout.Properties.Add(SizePolicy);
                uiHorGrlayout.Properties.Add(up_sample1);
                uiHorGrlayout.Properties.Add(up_sample2);

                //buttonCancel
                UIElementItem uiElbuttonCancel = new UIElementItem(uniqueSource.UniqueID, "buttonConfig", (ushort)UIElement.UI_PushButton, uiElementItemParent.Identificator, 0);
                UIElementProperty<string> up_caption = new UIElementProperty<string>(3, "Caption", "OK", 0x080);
                uiElbuttonCancel.Properties.Add(up_caption);
                uiElementItemParent.Child_IDs.Add(uiElarea.Identificator);
                window.Elements.Add(uiElarea);

                window.Elements.Add(uiGrlayout);
                uiHorGrlayout.Child_IDs.Add(uiElbuttonCancel.Identificator);
                window.Elements.Add(uiElbuttonCancel);
                uiElementItemParent.Child_IDs.Add(uiHorGrlayout.Identificator);
                window.Elements.Add(uiHorGrlayout);

                // Only the history view returns a button ID; OpenFormMessages stores it in the
                // manager as the Cancel button ID.
                result = uiElbuttonCancel.Identificator;
            }

            // In both branches the root layout is added to Elements last, after its children.
            window.Elements.Add(uiElementItemParent);

            return result;
        }



    }
}
