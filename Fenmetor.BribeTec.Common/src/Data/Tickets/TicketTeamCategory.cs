/*
 * Observable group of tickets for one team category, holding display state alongside the items.
 * Icon and Title are plain auto-properties, while IsSelected, IsExpanded and IsVisible raise
 * PropertyChanged only when the value actually changes. A new group starts visible, unselected and
 * collapsed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;
using Fenmetor.BribeTec.Common.Data.Tickets.Dto;

namespace Fenmetor.BribeTec.Common.Data.Tickets
{
    public class TicketTeamCategory : ObservableCollection<Ticket>
    {
        public TicketTeamCategory() { }
        public TicketTeamCategory(IEnumerable<Ticket> data) : base(data) { }

        public string Icon { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Counted from the current items on each read; the collection raises no PropertyChanged
        /// for Total, so bindings to it are not refreshed when tickets are added or removed.
        /// </summary>
        public int Total => this.Count();

        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsExpanded)));
                }
            }
        }

        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsVisible)));
                }
            }
        }
    }
}
