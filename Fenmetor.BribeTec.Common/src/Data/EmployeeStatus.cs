namespace Fenmetor.BribeTec.Common.Data
{
   using System;
   using SQLite;
   using SQLiteNetExtensions.Attributes;

   /// <summary>
   /// The Employee Status.
   /// </summary>
   public class EmployeeStatus
   {
      /// <summary>
      /// Gets or sets the Id.
      /// </summary>
      [PrimaryKey]
      public string Id { get; set; }

      /// <summary>
      /// Gets or sets the employeeNumber.
      /// </summary>
      [ForeignKey(typeof(EmployeeDetails))]
      public string EmployeeNumber { get; set; }

      /// <summary>
      /// Gets or sets the employee details.
      /// </summary>
      [OneToOne]
      public EmployeeDetails EmployeeDetails { get; set; }

      /// <summary>
      /// Gets or sets the Status.
      /// </summary>
      public string Status { get; set; }

      /// <summary>
      /// Gets or sets the DateTime.
      /// </summary>
      public DateTime DateTime { get; set; }

      /// <summary>
      /// Gets or sets the Position.
      /// </summary>
      public string Position { get; set; }

      /// <summary>
      /// Gets or sets the ReturnDate.
      /// </summary>
      public DateTime? ReturnDate { get; set; }

      /// <summary>
      /// Gets or sets the DataError.
      /// </summary>
      [Ignore]
      public string DataError { get; set; }

      /// <summary>
      /// Create a new EmployeeStatus from a DTO.
      /// </summary>
      /// <param name="dayStatus">DTO to convert.</param>
      /// <returns>EmployeeStatus.</returns>
      public static EmployeeStatus FromDto(EmployeeDayStatus dayStatus)
      {
         // A null DTO gives a null status, so callers must check the result before use.
         if (dayStatus == null)
         {
            return null;
         }

         // Id is the employee number, so one row per employee is kept and a newer status replaces
         // the older one under the same key.
         var result = new EmployeeStatus()
         {
            Id = dayStatus.EmployeeNumber,
            DateTime = dayStatus.StatusDate,
            EmployeeDetails = null,
            EmployeeNumber = dayStatus.EmployeeNumber,
            Status = dayStatus.DayStatus?.Description ?? "Unregistered",
         };

         // EmployeeDetails is left null here; the name and centre comparers below rely on it being
         // loaded later.
         return result;
      }

      /// <summary>
      /// Compare 2 <see cref="EmployeeStatus"/> objects by Employee Name.
      /// </summary>
      /// <param name="a">First employee status.</param>
      /// <param name="b">Second employee status.</param>
      /// <returns>An integer that indicates the relative values of a and b.</returns>
      public static int SortByEmployeeName(EmployeeStatus a, EmployeeStatus b)
      {
         // Null statuses or missing details compare as null names, which string.Compare orders
         // before any non-null name.
         return string.Compare(a?.EmployeeDetails?.Name, b?.EmployeeDetails?.Name, StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// Compare 2 <see cref="EmployeeStatus"/> objects by the day status.
      /// </summary>
      /// <param name="a">First employee status.</param>
      /// <param name="b">Second employee status.</param>
      /// <returns>An integer that indicates the relative values of a and b.</returns>
      public static int SortByEmployeeStatus(EmployeeStatus a, EmployeeStatus b)
      {
         int result;
         var statusOrderingA = GetStatusPriority(a.Status);
         var statusOrderingB = GetStatusPriority(b.Status);
         // B is compared to A, so the order runs from the highest priority number down: unknown
         // statuses (10) come first, then unregistered, sick, leave and work last.
         result = statusOrderingB.CompareTo(statusOrderingA);

         // Equal status priorities fall back to name order so the sort is stable across refreshes.
         if (result == 0)
         {
            result = SortByEmployeeName(a, b);
         }

         return result;
      }

      /// <summary>
      /// Compare 2 <see cref="EmployeeStatus"/> objects by their assigned cost centre.
      /// </summary>
      /// <param name="a">First employee status.</param>
      /// <param name="b">Second employee status.</param>
      /// <returns>An integer that indicates the relative values of a and b.</returns>
      public static int SortByCentre(EmployeeStatus a, EmployeeStatus b)
      {
         // Unlike the name comparer, this dereferences EmployeeDetails and throws if either side
         // has none loaded.
         int result = string.Compare(a.EmployeeDetails.HomeCentreId, b.EmployeeDetails.HomeCentreId, StringComparison.OrdinalIgnoreCase);

         if (result == 0)
         {
            result = SortByEmployeeName(a, b);
         }

         return result;
      }

      /// <summary>
      /// Compare 2 <see cref="EmployeeStatus"/> objects by their position.
      /// </summary>
      /// <param name="a">First employee status.</param>
      /// <param name="b">Second employee status.</param>
      /// <returns>An integer that indicates the relative values of a and b.</returns>
      public static int SortByPosition(EmployeeStatus a, EmployeeStatus b)
      {
         // Only "manager" ranks ahead (0); every other position ties at 10, so their relative
         // order depends on the sort algorithm.
         var positionPriorityA = GetPositionPriority(a.Position);
         var positionPriorityB = GetPositionPriority(b.Position);
         return positionPriorityA.CompareTo(positionPriorityB);
      }

      private static int GetStatusPriority(string status)
      {
         // A null status throws here; FromDto always sets "Unregistered" when the DTO has none.
         switch (status.ToLowerInvariant())
         {
            case "work":
               return 0;
            case "leave":
               return 1;
            case "sick":
               return 2;
            case "unregistered":
               return 3;
            default:
               return 10;
         }
      }

      private static int GetPositionPriority(string position)
      {
         // A null position throws; FromDto never sets Position.
         string x = position.ToLowerInvariant();

         switch (x)
         {
            case "manager":
               return 0;

            default:
               return 10;
         }
      }
   }
}
