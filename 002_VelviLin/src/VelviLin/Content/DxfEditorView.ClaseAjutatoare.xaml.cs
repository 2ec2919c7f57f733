/*
 * Holds small helper objects for the editor's property panel and lists. Each one captures the
 * state a single button, combo box, text box or field row needs, and exposes the handlers or
 * getter/setter pairs that the panel attaches to it. Most edits are applied by building a command
 * and passing it to view._vm.CommandManager.Execute. Several handlers then call DesenCVM to redraw
 * and ReconstruiestePanoulProprietati to rebuild the panel. The numeric setters return null on
 * success or a baa.cal string when the input is rejected, and skip the command when the new value
 * equals the current one within a tolerance.
 */
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Helpers;
using Microsoft.CSharp.RuntimeBinder;
using netDxf;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelviLin.Content
{
    public partial class DxfEditorView : UserControl, IDocumentInFila
    {
        // =============================================================
        // STERGERE RESTRICTIE
        // =============================================================
        private sealed partial class RestrictionRemoval
        {
            /// <summary>
            /// Runs these steps in order: save the dossier, unlink the polygon from its number,
            /// redraw, mark the document modified, then rebuild the panel. Any exception is shown
            /// as a red status with its message. Steps that finished before the exception stay
            /// applied.
            /// </summary>
            internal void OnRemoveRestrictionClick(object sender, RoutedEventArgs e)
            {
                try
                {
                    dosarVm.SaveChanges();
                    view.DesfaLegaturaParcelei(poly, dosarVm.NrDosar);
                    view.DesenCVM();
                    view._vm.IsModified = true;
                    view.ReconstruiestePanoulProprietati();

                    // The status text is the dossier number placed between two baa.cal strings.
                    MessageManager.SendStatus(baa.cal.KL() + dosarVm.NrDosar + baa.cal.Beg(), Brushes.Green);
                }
                catch (Exception exc)
                {
                    MessageManager.SendStatus(baa.cal.SN() + exc.Message, Brushes.Red);
                }
            }
        }

        // =============================================================
        // ACTE DIN DOSAR
        // =============================================================
        private sealed class ActListScope
        {
            /// <summary>
            /// Shared by every ActRemoval created for one list of acts, so each removal button
            /// reaches the same dossier view model and view.
            /// </summary>
            public DosarViewModel dosarVm;
            public DxfEditorView view;
        }

        /// <summary>
        /// Each remove button gets its own instance, pairing the act shown on that row with the
        /// shared scope.
        /// </summary>
        private sealed class ActRemoval
        {
            public EditableActItem capturedAct;
            public ActListScope scope;

            internal void OnRemoveClick(object sender, RoutedEventArgs e)
            {
                scope.dosarVm.RemoveAct(capturedAct);
                // The panel is rebuilt after removal so the act's row no longer appears.
                scope.view.ReconstruiestePanoulProprietati();
            }
        }

        // =============================================================
        // COMBO CU COD
        // =============================================================
        private sealed class ComboCodeBinding
        {
            public string currentCode;
            public ComboBox combo;
            public Action<string> setter;
            public List<object> comboItems;

            /// <summary>
            /// Resolves a member read by name at runtime, so items of any type, including
            /// ExpandoObject, can be read through the same code. A new call site is built on every
            /// call and is never cached. A missing member throws RuntimeBinderException to the
            /// caller.
            /// </summary>
            private static dynamic GetDynamicMember(object target, string memberName)
            {
                var site = CallSite<Func<CallSite, object, object>>.Create(
                    Microsoft.CSharp.RuntimeBinder.Binder.GetMember(
                        CSharpBinderFlags.None,
                        memberName,
                        typeof(DxfEditorView),
                        new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                return site.Target(site, target);
            }

            internal bool IsCurrentItem(object item)
            {
                // The comparison is bound at runtime. When the member holds a string, this is
                // string value equality with currentCode. A missing member throws, because no
                // exception is caught here.
                return GetDynamicMember(item, baa.cal.BKn()) == currentCode;
            }

            internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // ExpandoObject selections return early, so they never reach the setter.
                if (combo.SelectedItem is ExpandoObject) return;

                // Any failure reading or casting the code member is swallowed, which leaves the
                // bound value unchanged.
                try
                {
                    dynamic item = combo.SelectedItem;
                    if (item != null)
                    {
                        setter((string)GetDynamicMember((object)item, baa.cal.BKn()));
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Acts only when the user typed text without picking an item. The typed text is looked
            /// up case-insensitively against each item's display member, and the first hit passes
            /// its code to the setter. For example, typing "abc" against an item displaying "ABC"
            /// with code "X1" calls setter("X1"). With no hit, the raw typed text is passed
            /// instead.
            /// </summary>
            internal void CommitTypedText(object sender, RoutedEventArgs e)
            {
                if (combo.SelectedItem == null && !string.IsNullOrWhiteSpace(combo.Text))
                {
                    // With several items showing the same text, FirstOrDefault picks the earliest
                    // in comboItems.
                    dynamic match = comboItems.FirstOrDefault(MatchesTypedText);
                    if (match != null)
                    {
                        setter((string)GetDynamicMember((object)match, baa.cal.BKn()));
                        return;
                    }
                    setter(combo.Text);
                }
            }

            internal bool MatchesTypedText(object item)
            {
                // Ignores case and culture, comparing ordinally. An item lacking the display
                // member throws, and so does one whose display member is not a string.
                return string.Equals((string)GetDynamicMember(item, baa.cal.anr()), combo.Text, StringComparison.OrdinalIgnoreCase);
            }
        }

        // =============================================================
        // TEXTBOX CU CONFIRMARE
        // =============================================================
        private sealed class TextBoxCommitBinding
        {
            /// <summary>
            /// Set by Enter or Escape so that the LostFocus which follows clearing focus does not
            /// write the value a second time.
            /// </summary>
            public bool committed;
            public Action<string> setter;
            public TextBox tb;
            public DxfEditorView view;
            /// <summary>
            /// The value the box started with. Escape restores it and LostFocus compares against
            /// it, with null treated as an empty string.
            /// </summary>
            public string value;

            internal void OnKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter)
                {
                    // Set before focus is cleared, so the LostFocus handler raised by losing focus
                    // sees it and skips its own write.
                    committed = true;
                    setter(tb.Text);
                    Keyboard.ClearFocus();
                    view.Focus();
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.Escape)
                {
                    // Escape discards the typed text without calling the setter.
                    tb.Text = value ?? string.Empty;
                    committed = true;
                    Keyboard.ClearFocus();
                    view.Focus();
                    e.Handled = true;
                }
            }

            internal void OnLostFocus(object sender, RoutedEventArgs e)
            {
                // Focus left without Enter or Escape, so the text is written only if it differs
                // from the starting value.
                if (!committed)
                {
                    if (tb.Text != (value ?? string.Empty))
                    {
                        setter(tb.Text);
                    }
                }
                // Cleared so the next edit in this box commits on focus loss again.
                committed = false;
            }
        }

        private sealed class PolylineAction
        {
            public DxfEditorView view;
            public Polyline2D poly;

            /// <summary>
            /// Selects the parcel polyline captured for this button.
            /// </summary>
            internal void OnClick(object sender, RoutedEventArgs e)
            {
                view.SelecteazaParcela(poly);
            }
        }

        private sealed class ContourMatch
        {
            public int id;
            public Polyline2D contur;

            /// <summary>
            /// Predicate for finding the document entry whose ID equals the captured id among
            /// polyline–document pairs.
            /// </summary>
            internal bool IsSameId(KeyValuePair<Polyline2D, DocumentManager.CGXmlDoc> pair)
            {
                return pair.Value.ID == id;
            }

            /// <summary>
            /// Predicate matching the editor entity whose DxfEntity compares equal with == to the
            /// captured contour.
            /// </summary>
            internal bool IsSameEntity(EditorEntity entity)
            {
                return entity.DxfEntity == contur;
            }
        }

        private sealed class TextInsidePolyline
        {
            public string layerName;
            public Polyline2D poly;

            internal bool Matches(netDxf.Entities.Text text)
            {
                // A text whose layer is null or has another name, compared case-insensitively, is
                // rejected before the geometry test.
                if (text.Layer?.Name.Equals(layerName, StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    // Only X and Y of the insertion point are tested against the polyline, so Z is
                    // ignored.
                    return DxfEditorViewModel.IsPointInsideClosedPolyline(poly, text.Position.X, text.Position.Y);
                }
                return false;
            }
        }

        // =============================================================
        // INITIALIZARE  PanouToateTextele 
        // =============================================================
        private sealed class TextRotationGroup
        {
            public List<EntityObject> toateTextele;

            /// <summary>
            /// Expects at least one text, because rotatii[0] is read after All.
            /// </summary>
            internal double? GetCommonRotation()
            {
                var rotatii = toateTextele.Select(VelviLin.Core.DxfEditor.ManerRotireText.Rotatie).ToList();

                // Every rotation is compared with the first, not pairwise. For example, 30 and
                // 30.0004 give 30, but 30 and 30.01 give null.
                bool toateEgale = rotatii.All(h => Math.Abs(h - rotatii[0]) < 0.001);
                if (!toateEgale) return null; // Inconsistent

                return rotatii[0];
            }
        }

        // =============================================================
        // MODIFICARE  CULORI  +  OCLUZIE PAMANT *
        // =============================================================
        private sealed class SelectionProperties
        {
            public List<VelviLin.Core.DxfEditor.EditorEntity> selected;
            public DxfEditorView view;
            public List<netDxf.Entities.Text> texts;
            public List<MText> mtexts;

            internal bool HasSameLayerAsFirst(VelviLin.Core.DxfEditor.EditorEntity e)
            {
                // Predicate used to check whether every selected entity shares the first one's
                // layer, so selected must not be empty.
                return e.LayerName == selected[0].LayerName;
            }

            internal void ChangeLayer(string newLayer)
            {
                var entities = selected.Select(x => x.DxfEntity).ToList();
                // A single command covers all selected entities, rather than one command per
                // entity.
                var cmd = new ChangeMultipleEntitiesLayerCommand(view._vm, entities, newLayer);

                view._vm.CommandManager.Execute(cmd);
                view.DesenCVM();
                view.ReconstruiestePanoulProprietati();
            }

            internal double? GetCommonHeight()
            {
                // Text and MText heights are merged into one list, so a mixed selection shows a
                // height only when all of them agree.
                var allHeights = texts.Select(t => t.Height).Concat(mtexts.Select(m => m.Height)).ToList();
                // The Count check makes an empty selection give null instead of indexing an empty
                // list. For example, heights 2.5 and 2.5004 give 2.5, but 2.5 and 2.6 give null.
                bool toateEgale = allHeights.Count > 0 && allHeights.All(h => Math.Abs(h - allHeights[0]) < 0.001);
                return toateEgale ? (double?)allHeights[0] : null;
            }

            internal string SetHeight(double val)
            {
                // Zero or negative heights are rejected before any command runs, and the returned
                // string is the message for the caller.
                if (val <= 0) return baa.cal.BKO();
                // Issues one command per text and per MText, so three selected entities produce
                // three executions. Nothing is redrawn here.
                foreach (var t in texts)
                {
                    var cmd = new VelviLin.Core.DxfEditor.Commands.EditTextHeightCommand(view._vm, t, val);
                    view._vm.CommandManager.Execute(cmd);
                }
                foreach (var m in mtexts)
                {
                    var cmd = new VelviLin.Core.DxfEditor.Commands.EditMTextHeightCommand(view._vm, m, val);
                    view._vm.CommandManager.Execute(cmd);
                }
                return null;
            }

            /// <summary>
            /// Sets the color of every selected entity to ByLayer with one command, then redraws
            /// and rebuilds the panel.
            /// </summary>
            internal void OnColorByLayerClick(object s, RoutedEventArgs ev)
            {
                var entities = selected.Select(x => x.DxfEntity).ToList();
                var cmd = new ChangeMultipleEntitiesColorCommand(view._vm, entities, AciColor.ByLayer);
                view._vm.CommandManager.Execute(cmd);
                view.DesenCVM();
                view.ReconstruiestePanoulProprietati();
            }

            internal void OnPickColorClick(object s, RoutedEventArgs ev)
            {
                // Open Color Picker
                var picker = new ColorPickerDialog();
                picker.Owner = Window.GetWindow(view);
                // The picker always opens on white, not on the selection's current color.
                picker.SetColor(255, 255, 255); // Default
                // Nothing changes unless the dialog returns true.
                if (picker.ShowDialog() == true)
                {
                    var newColor = new AciColor(picker.ResultR, picker.ResultG, picker.ResultB);
                    var entities = selected.Select(x => x.DxfEntity).ToList();
                    var cmd = new ChangeMultipleEntitiesColorCommand(view._vm, entities, newColor);
                    view._vm.CommandManager.Execute(cmd);
                    view.DesenCVM();
                    view.ReconstruiestePanoulProprietati();
                }
            }
        }

        // =============================================================
        // MODIFICARE  PROPRIETATI( MTEXT ) 
        // =============================================================
        private sealed class MTextProperties
        {
            public MText mtext;
            public DxfEditorView view;

            internal void SetValue(string val)
            {
                // Issues a command and redraws only when the string differs, compared ordinally
                // and case-sensitively.
                if (val != mtext.Value)
                {
                    var cmd = new EditMTextValueCommand(view._vm, mtext, val);
                    view._vm.CommandManager.Execute(cmd);
                    view.DesenCVM();
                }
            }

            internal double? GetHeight()
            {
                return mtext.Height;
            }

            internal string SetHeight(double val)
            {
                if (val <= 0) return baa.cal.BKO();
                // Changes smaller than 0.0005 are ignored. For example, setting 2.0003 on a height
                // of 2.0 issues no command.
                if (Math.Abs(val - mtext.Height) > 0.0005)
                {
                    var cmd = new EditMTextHeightCommand(view._vm, mtext, val);
                    view._vm.CommandManager.Execute(cmd);
                }
                return null;
            }

            /// <summary>
            /// Exposes rotation through a getter alone, so the panel can show it but cannot set it
            /// through this object.
            /// </summary>
            internal double? GetRotation()
            {
                return mtext.Rotation;
            }

            internal double? GetPosX()
            {
                return mtext.Position.X;
            }

            internal string SetPosX(double val)
            {
                // The move command receives both the old and the new coordinates. Y is passed
                // unchanged, so only X moves.
                if (Math.Abs(val - mtext.Position.X) > 0.000000001)
                {
                    var cmd = new MoveMTextCommand(view._vm, mtext, mtext.Position.X, mtext.Position.Y, val, mtext.Position.Y);
                    view._vm.CommandManager.Execute(cmd);
                }
                return null;
            }

            internal double? GetPosY()
            {
                return mtext.Position.Y;
            }

            internal string SetPosY(double val)
            {
                // Same as SetPosX with the axes swapped, so X is kept and only Y moves.
                if (Math.Abs(val - mtext.Position.Y) > 0.000000001)
                {
                    var cmd = new MoveMTextCommand(view._vm, mtext, mtext.Position.X, mtext.Position.Y, mtext.Position.X, val);
                    view._vm.CommandManager.Execute(cmd);
                }
                return null;
            }
        }

        // =============================================================
        // MODIFICARE  PROPRIETATI( TEXT ) 
        // =============================================================
        private sealed class TextProperties
        {
            public netDxf.Entities.Text text;
            public DxfEditorView view;

            internal void SetValue(string val)
            {
                // Unlike the height and position setters, a value change also redraws immediately.
                if (val != text.Value)
                {
                    var cmd = new EditTextValueCommand(view._vm, text, val);
                    view._vm.CommandManager.Execute(cmd);
                    view.DesenCVM();
                }
            }

            internal double? GetHeight()
            {
                return text.Height;
            }

            internal string SetHeight(double val)
            {
                if (val <= 0) return baa.cal.BKO();
                // Same 0.0005 tolerance and non-positive rejection as the MText height setter.
                if (Math.Abs(val - text.Height) > 0.0005)
                {
                    var cmd = new EditTextHeightCommand(view._vm, text, val);
                    view._vm.CommandManager.Execute(cmd);
                }
                return null;
            }

            internal double? GetRotation()
            {
                return text.Rotation;
            }

            internal double? GetPosX()
            {
                return text.Position.X;
            }

            internal string SetPosX(double val)
            {
                // Differences up to 1e-9 count as unchanged, so rewriting the displayed value
                // issues no command.
                if (Math.Abs(val - text.Position.X) > 1e-9)
                {
                    var cmd = new MoveTextCommand(view._vm, text, text.Position.X, text.Position.Y, val, text.Position.Y);
                    view._vm.CommandManager.Execute(cmd);
                }
                return null;
            }

            internal double? GetPosY()
            {
                return text.Position.Y;
            }

            internal string SetPosY(double val)
            {
                if (Math.Abs(val - text.Position.Y) > 1e-9)
                {
                    var cmd = new MoveTextCommand(view._vm, text, text.Position.X, text.Position.Y, text.Position.X, val);
                    view._vm.CommandManager.Execute(cmd);
                }
                return null;
            }
        }

        // =============================================================
        // MODIFICARE  PROPRIETATI( LINE) 
        // =============================================================
        private sealed class LineProperties
        {
            public netDxf.Entities.Line line;
            public DxfEditorView view;

            /// <summary>
            /// Both endpoints always go into one command, even when only one coordinate changed.
            /// Nothing is issued when Vector3.Equals finds both points equal to the current ones.
            /// </summary>
            internal void ApplyPoints(Vector3 newStart, Vector3 newEnd)
            {
                if (newStart.Equals(line.StartPoint) && newEnd.Equals(line.EndPoint)) return;
                var cmd = new EditLinePointsCommand(view._vm, line, newStart, newEnd);
                view._vm.CommandManager.Execute(cmd);
            }

            internal double? GetStartX()
            {
                return line.StartPoint.X;
            }

            /// <summary>
            /// Rebuilds the start point with the new X, keeping its Y and Z and the end point. For
            /// example, a start of (1,2,0) with val 5 becomes (5,2,0). Any value is accepted, so
            /// this always returns null.
            /// </summary>
            internal string SetStartX(double val)
            {
                ApplyPoints(new Vector3(val, line.StartPoint.Y, line.StartPoint.Z), line.EndPoint);
                return null;
            }

            internal double? GetStartY()
            {
                return line.StartPoint.Y;
            }

            internal string SetStartY(double val)
            {
                // Keeps X and Z of the start point and the whole end point, replacing only the
                // start Y.
                ApplyPoints(new Vector3(line.StartPoint.X, val, line.StartPoint.Z), line.EndPoint);
                return null;
            }

            internal double? GetEndX()
            {
                return line.EndPoint.X;
            }

            internal string SetEndX(double val)
            {
                // Keeps the start point and the end point's Y and Z, replacing only the end X.
                ApplyPoints(line.StartPoint, new Vector3(val, line.EndPoint.Y, line.EndPoint.Z));
                return null;
            }

            internal double? GetEndY()
            {
                return line.EndPoint.Y;
            }

            internal string SetEndY(double val)
            {
                // Keeps the start point and the end point's X and Z, replacing only the end Y.
                ApplyPoints(line.StartPoint, new Vector3(line.EndPoint.X, val, line.EndPoint.Z));
                return null;
            }
        }
    }
}
