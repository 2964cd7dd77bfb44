/*
 * Runs a Simulator over the given instructions one step at a time, showing register values and
 * selecting the editor line about to run. The constructor wires the simulator events and calls Run
 * last, so the controls and handlers exist before the first callback. Continue releases one paused
 * step through the shared AutoResetEvent. ExecuteToEnd first clears DebugService.ShouldStop so the
 * loop stops pausing. Simulator callbacks arrive on the simulator thread and are marshalled to the
 * UI with Dispatcher.Invoke.
 */
using System;
using System.Linq;
using HmmmIDE.Intellisense;
using System.Threading;
using MahApps.Metro.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
namespace HmmmIDE.Debug {
    /// <summary>
    /// Debugger.xaml 的交互逻辑
    /// </summary>
    public partial class Debugger : MetroWindow {

        public static readonly RoutedUICommand Continue = new RoutedUICommand("Continue the simulator", "Continue", typeof(Debugger));
        public static readonly RoutedUICommand ExecuteToEnd = new RoutedUICommand("Execute To End", "ExecuteToEnd", typeof(Debugger));
        /// <summary>
        /// Reads DebugService.Registers on every access, so it follows whatever array Initialize
        /// last created.
        /// </summary>
        private Register[] RegistersData {
            get {
                return DebugService.Registers;
            }
        }
        private Instruction[] mInstructions;
        Simulator simulator;
        AutoResetEvent _ShouldContinue;
        private TextEditor _hmmmEditor;

        public Debugger(Instruction[] instructions, TextEditor editor) {
            simulator = new Simulator(instructions);
            InitializeComponent();
            RegisterList.ItemsSource = DebugService.Registers;
            this.mInstructions = instructions;
            // The same AutoResetEvent the simulator loop waits on; each Set releases exactly one
            // waiting step.
            this._ShouldContinue = simulator._ShouldContinue;
            simulator.CommandExecuted += UpdateUIEvent;
            simulator.SimulationFinished += FinishUIEvent;
            simulator.SimulationFinished += SetExecutionStateEvent;
            this._hmmmEditor = editor;
            simulator.Run();
        }
        private bool CanContinue = true;



        /// <summary>
        /// Continue stays enabled until SetExecutionStateEvent clears CanContinue when the
        /// simulation finishes.
        /// </summary>
        private void CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = CanContinue;
        }
        private void ContinueDebug(object sender, ExecutedRoutedEventArgs e) {
            _ShouldContinue.Set();
        }

        private void StopDebugging(object sender, ExecutedRoutedEventArgs e) {
            this.simulator.Stop();
        }

        private void UpdateUIEvent(object sender, Simulator.SimulatorEventArgs e) {

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate {
                    // The array reference never changes, so clearing ItemsSource before
                    // reassigning it forces the list to rebuild its items with the new values.
                    this.RegisterList.ItemsSource = null;
                    this.RegisterList.ItemsSource = RegistersData;
                    this.lblIndicator.Content = string.Format("Line To Be Executed {0}. PC: {1}", e.LineNumber, e.PC);
                    var line = this._hmmmEditor.Document.Lines[e.LineNumber - 1];
                    this._hmmmEditor.Select(line.Offset, line.Length);
                }));
        }
        private void FinishUIEvent(object sender, EventArgs e) {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                        delegate {
                            this.RegisterList.ItemsSource = null;
                            this.RegisterList.ItemsSource = RegistersData;
                            this.lblIndicator.Content = string.Format("Execution Finished");
                        }));
        }
        private void SetExecutionStateEvent(object sender, EventArgs e) {
            this.CanContinue = false;
        }

        private void Debugger_Closed(object sender, EventArgs e) {
            this.simulator.Stop();
            this.IE.Close();
            // Returns the editor to editing once debugging ends.
            this._hmmmEditor.IsReadOnly = false;
        }

        private void ExecuteToEndMethod(object sender, ExecutedRoutedEventArgs e) {
            // With ShouldStop false the loop no longer waits between instructions, so this single
            // Set runs the rest of the program.
            DebugService.ShouldStop = false;
            this._ShouldContinue.Set();
        }
    }
}
