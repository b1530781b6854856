/*
 * Relays software-update progress to the GUI: each UpdateEvent passed to Handle becomes a caption
 * update for one label, sent through the SystemMenuBuilder given at construction.
 */
using System;
using System.Collections.Generic;
using DALVIRA.SoftwareManager.Abstractions;
using SwUpdateManager.SwUpdateArtifacts;

namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu.Handlers.SwUpdate
{
    /// <summary>
    /// Обработчик событий UpdateHandler;
    /// </summary>
    class UpdateEventHandler
    {
        SystemMenuBuilder _builder;
        uint _labelId;
        public UpdateEventHandler(SystemMenuBuilder builder, uint swUpdateLabelId)
        {
            _builder = builder;
            _labelId = swUpdateLabelId;
        }

        /// <summary>
        /// Shows each update event's status and message on the label.
        /// </summary>
        public void Handle(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if e is not an UpdateEvent.
            var update = (UpdateEvent)e;
            var data = new Dictionary<(uint, uint), ICollection<object[]>>();
            // The key pairs the label id with the CaptionLabel type, and its one property row
            // holds the Caption id, the value type and text of the form "Status: Message".
            data[(_labelId, (uint)UITypeEnum.CaptionLabel)] = new List<object[]> { new object[] { (int)UIElementPropertyName.Caption, typeof(string), $"{update.Status}: {update.Message}" } };
            _builder.OutputToGUI("main", (byte)InfoType.Request, data, false);
        }


    }
}
