/*
 * Plain data holders for employee attendance status on a team view, with no behavior beyond
 * constructors that copy their arguments into properties. EmployeeStatusAttendanceChanged pairs
 * one changed status report with the sorted list it belongs to. A rectification group carries an
 * id, a description and one rectification, which splits reports into check-in, missing check-in,
 * check-out and missing check-out lists, tagged with a state.
 */
using Fenmetor.BribeTec.Client.Core.Exceptions;
using Fenmetor.BribeTec.Client.Core.Models;
using Fenmetor.BribeTec.Client.Core.Models.Backend;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Views.Popups;
using Fenmetor.BribeTec.Common;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    public class EmployeeStatusAttendanceChanged
    {
        public EmployeeStatusReport EmployeeStatus { get; set; }
        public List<EmployeeStatusReport> SortedEmployeeStatus { get; set; }

        /// <summary>
        /// Stores the list reference itself, so later changes to the caller's list are visible
        /// here.
        /// </summary>
        public EmployeeStatusAttendanceChanged(EmployeeStatusReport employeeStatus, List<EmployeeStatusReport> sortedEmployeeStatusList)
        {
            EmployeeStatus = employeeStatus;
            SortedEmployeeStatus = sortedEmployeeStatusList;
        }
    }

    #region EmployeeRectifications
    public class EmployeeStatusRectificationGroup
    {
        public string Id { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The constructor leaves this null until a caller assigns it.
        /// </summary>
        public EmployeeStatusRectification Rectifications { get; set; }

        public EmployeeStatusRectificationGroup(string id, string description)
        {
            Id = id;
            Description = description;
        }
    }

    public class EmployeeStatusRectification
    {
        /// <summary>
        /// None of the four lists is initialized, so each stays null until set.
        /// </summary>
        public EmployeeStatusRectificationState RectificationState { get; set; }
        public List<EmployeeStatusReport> CheckInRecords { get; set; }
        public List<EmployeeStatusReport> NoCheckInRecords { get; set; }
        public List<EmployeeStatusReport> CheckOutRecords { get; set; }
        public List<EmployeeStatusReport> NoCheckOutRecords { get; set; }
    }

    public enum EmployeeStatusRectificationState
    {
        Remove,
        Update,
        Add,
        /// <summary>
        /// With default numbering None is 3, after Remove 0, Update 1 and Add 2.
        /// </summary>
        None
    }
    #endregion
}
