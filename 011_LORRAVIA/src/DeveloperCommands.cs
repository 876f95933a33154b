/*
 * Two menu commands for a 2D CAD document. One flips the view's DrawingPerformance display
 * setting, and the other shows or hides a PickBoxEntity that follows the mouse in the viewport.
 * Each command is built lazily as a RelayCommand that pairs an execute method with a can-execute
 * method. The can-execute methods also set IsChecked on a checkable menu item sender, so the menu
 * tick mirrors the current state whenever availability is queried.
 */
using System.Windows.Input;

namespace LORRAVIA
{
    public class CAD2DDeveloperCommands : CommandList
    {
        private RelayCommand _ToggleDrawingPerformanceCommand;
        /// <summary>
        /// Kept across toggles so that the same entity and mouse handler can be removed later;
        /// created on the first show.
        /// </summary>
        private PickBoxEntity _pickBoxEntity;
        private RelayCommand _drawPickBoxCommand;

        public CAD2DDeveloperCommands(Workspace ws) : base(ws)
        { }

        /// <summary>
        /// Built on first access, after which every get returns the same command instance.
        /// </summary>
        public ICommand ToggleDrawingPerformanceCommand
        {
            get 
            {
                if (_ToggleDrawingPerformanceCommand == null)
                {
                    _ToggleDrawingPerformanceCommand = new RelayCommand(
                        p => 
                        {
                            OnToggleDrawingPerformance(p);
                        },
                        p => 
                        {
                            return CanToggleDrawingPerformance(p);
                        });
                }

                return _ToggleDrawingPerformanceCommand;
            }
        }

        /// <summary>
        /// Availability depends only on the parameter check; finding the sender and active document
        /// only refreshes the tick mark.
        /// </summary>
        private bool CanToggleDrawingPerformance(object parameter)
        {
            bool is_valid = AssertValidCommandParameter(parameter, UICommandParameterType.All);

            IUICommandWidget sender;
            CAD2DDocumentViewModel active_object;
            if (GetCommandParameterSenderAndActiveObject(true, parameter,
                out sender, out active_object))
            {
                if (is_valid && sender != null && sender is CheckableMenuItemModel)
                {
                    (sender as CheckableMenuItemModel).IsChecked = active_object.CADProjectViewContext.DisplaySettings.DrawingPerformance;
                }
            }

            return is_valid;
        }

        /// <summary>
        /// Returns silently when no active document can be resolved from the parameter.
        /// </summary>
        private void OnToggleDrawingPerformance(object parameter)
        {
            CAD2DDocumentViewModel active_object;
            IUICommandWidget sender;
            if (!GetCommandParameterSenderAndActiveObject(false, parameter,
                out sender, out active_object))
            {
                return;
            }

            active_object.CADProjectViewContext.DisplaySettings.DrawingPerformance = !active_object.CADProjectViewContext.DisplaySettings.DrawingPerformance;
        }

        public ICommand DrawPickBoxCommand
        {
            get
            {
                if (_drawPickBoxCommand == null)
                {
                    _drawPickBoxCommand = new RelayCommand(
                        p =>
                        {
                            OnDrawPickBox(p);
                        },
                        p =>
                        {
                            return CanDrawPickBox(p);
                        });
                }

                return _drawPickBoxCommand;
            }
        }

        private bool CanDrawPickBox(object parameter)
        {
            bool is_valid = AssertValidCommandParameter(parameter, UICommandParameterType.All);

            IUICommandWidget sender;
            CAD2DDocumentViewModel active_object;
            if (GetCommandParameterSenderAndActiveObject(true, parameter,
                out sender, out active_object))
            {
                if (is_valid && sender != null && sender is CheckableMenuItemModel)
                {
                    (sender as CheckableMenuItemModel).IsChecked = _pickBoxEntity != null ? active_object.CADProjectViewContext.Viewport.Entities.Contains(_pickBoxEntity) : false;
                }
            }

            return is_valid;
        }

        /// <summary>
        /// Toggles the pick box: if it is in the active viewport it is removed, otherwise it is
        /// created if needed and added.
        /// </summary>
        private void OnDrawPickBox(object parameter)
        {
            CAD2DDocumentViewModel active_object;
            IUICommandWidget sender;
            if (!GetCommandParameterSenderAndActiveObject(false, parameter,
                out sender, out active_object))
            {
                return;
            }

            // remove it
            if (_pickBoxEntity != null && active_object.CADProjectViewContext.Viewport.Entities.Contains(_pickBoxEntity))
            {
                // Unsubscribing before removal stops the hidden entity from tracking mouse moves.
                active_object.CADProjectViewContext.Viewport.LORRAVIAMouseMove -= _pickBoxEntity.OnViewportMouseMove;
                active_object.CADProjectViewContext.Viewport.RemoveEntity(_pickBoxEntity);
            }
            else
            {
                // put it back
                if (_pickBoxEntity == null)
                {
                    _pickBoxEntity = new PickBoxEntity();
                }

                // attach handler
                active_object.CADProjectViewContext.Viewport.LORRAVIAMouseMove += _pickBoxEntity.OnViewportMouseMove;

                active_object.CADProjectViewContext.Viewport.AddEntity(_pickBoxEntity);
            }
        }
    }
}
