namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu.Handlers.SwUpdate
{
    /// <summary>
    /// Обработчик событий UpdateHandler;
    /// </summary>
    class UpdateEventHandler
    {
        /// <summary>
        /// Holds the menu builder and the id of the label tied to update status.
        /// </summary>
        SystemMenuBuilder _builder;
        uint _labelId;
        public UpdateEventHandler(SystemMenuBuilder builder, uint swUpdateLabelId)
        {
            _builder = builder;
            _labelId = swUpdateLabelId;
        }


    }
}
