/*
 * Keeps one visible flag per registered panel id. Register adds an id as hidden, or hides it again
 * if it is already there. HideAll clears every flag, and ShowAll sets only ids that were
 * registered, skipping unknown ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// Keeps which right-toolbar panels the perspective shows.
    /// </summary>
    public class PanelItemHelper
    {
        private readonly PhoticViewModel _photicViewModel;
        private readonly Dictionary<Guid, bool> _visible = new Dictionary<Guid, bool>();

        public PanelItemHelper(PhoticViewModel photicViewModel)
        {
            _photicViewModel = photicViewModel;
        }

        public void Register(Guid panelItemId)
        {
            _visible[panelItemId] = false;
        }

        public void HideAll()
        {
            // The keys are copied first so the dictionary is not written to while it is being
            // enumerated.
            foreach (var id in _visible.Keys.ToList())
                _visible[id] = false;
        }

        public void ShowAll(Guid[] panelItemIds)
        {
            foreach (var id in panelItemIds.Where(_visible.ContainsKey))
                _visible[id] = true;
        }
    }
}
