/*
 * Holds one ticket's data as a bindable object. Every property reads a private backing field and
 * writes through SetProperty, which is inherited from ObservableObject, so the base class can
 * notify anything bound to the ticket. Nothing is computed or validated here, and values are kept
 * exactly as they are set. The ticket carries its identity, account, case, status, category, dates
 * and tags.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;

namespace Fenmetor.BribeTec.Common.Data.Tickets
{
    public class Ticket : ObservableObject
    {
        private bool _isSelected;
        private string _referenceId;
        private TicketCategory _category;
        private DateTime _createdDate;
        private string _accountId;
        private string _accountName;
        private TicketStatus _status;
        private string _caseNumber;
        private string _caseId;
        private TicketSource _ticketSource;
        /// <summary>
        /// EditDate is the only nullable date. The other dates are plain DateTime and read as
        /// DateTime.MinValue until they are assigned.
        /// </summary>
        private DateTime? _editDate;
        private string _submitter;
        private string _subCategoryName;
        private DateTime _resolvedDate;
        private DateTime _closedDate;
        private ObservableCollection<TicketTag> _tags;

        public TicketSource TicketSource
        {
            get { return _ticketSource; }
            set { SetProperty(ref _ticketSource, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
        public string ReferenceId
        {
            get { return _referenceId; }
            set
            {
                SetProperty(ref _referenceId, value);
            }
        }
        public TicketCategory Category
        {
            get { return _category; }
            set { SetProperty(ref _category, value); }
        }
        public string AccountId
        {
            get { return _accountId; }
            set { SetProperty(ref _accountId, value); }
        }
        public string AccountName
        {
            get { return _accountName; }
            set { SetProperty(ref _accountName, value); }
        }
        public DateTime? EditDate
        {
            get { return _editDate; }
            set { SetProperty(ref _editDate, value); }
        }

        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set
            {
                SetProperty(ref _createdDate, value);
            }
        }
        public TicketStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
        public string CaseNumber
        {
            get { return _caseNumber; }
            set { SetProperty(ref _caseNumber, value); }
        }
        public string CaseId
        {
            get { return _caseId; }
            set { SetProperty(ref _caseId, value); }
        }

        /// <summary>
        /// The requester email is held in the field _submitter, so trace that field, not the
        /// property name, when following where the value is stored.
        /// </summary>
        public string RequesterEmail
        {
            get { return _submitter; }
            set { SetProperty(ref _submitter, value); }
        }

        public string SubCategoryName
        {
            get { return _subCategoryName; }
            set { SetProperty(ref _subCategoryName, value); }
        }

        /// <summary>
        /// ResolvedDate and ClosedDate have no null state, so an unresolved or open ticket can only
        /// be recognised by comparing against DateTime.MinValue or by its Status.
        /// </summary>
        public DateTime ResolvedDate
        {
            get { return _resolvedDate; }
            set { SetProperty(ref _resolvedDate, value); }
        }

        public DateTime ClosedDate
        {
            get { return _closedDate; }
            set { SetProperty(ref _closedDate, value); }
        }

        /// <summary>
        /// Tags is null until a collection is assigned. Only replacing the whole collection goes
        /// through SetProperty; adding or removing tags in the existing ObservableCollection raises
        /// that collection's own CollectionChanged instead.
        /// </summary>
        public ObservableCollection<TicketTag> Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }
    }
}
