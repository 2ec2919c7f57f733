/*
 * Makes a tarla balancing result undoable: Undo restores the original state into the document and
 * Execute reapplies the result, each followed by a rebuild of the view model from the document.
 */
namespace VelviLin.Core.DxfEditor.TarlaBalancer
{
    public class TarlaBalancerCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly TarlaBalancerResult _result;
        
        public string Description => "Tarla Balancer – optimizare suprafețe";

        /// <summary>
        /// Starts true, so the first Execute does nothing; only later calls, such as a redo after
        /// Undo, reapply the result.
        /// </summary>
        private bool _firstExecution = true;

        public TarlaBalancerCommand(DxfEditorViewModel vm, TarlaBalancerResult result)
        {
            _vm = vm;
            _result = result;
        }

        public void Execute()
        {
            if (_firstExecution)
            {
                _firstExecution = false;
                return; // documentul e deja în starea noua (a fost scris în document înainte de a pune comanda pe stivă)
            }

            if (_vm.Document is not null) TarlaBalancerEngine.ReapplyState(_result, _vm.Document);
            _vm.RebuildFromDocument();
        }

        public void Undo()
        {
            if (_vm.Document is not null) TarlaBalancerEngine.RestoreOriginalState(_result, _vm.Document);
            _vm.RebuildFromDocument();
        }
    }
}
