namespace Fenmetor.BribeTec.Common.Data
{
   using System;

   /// <summary>
   /// Employee on vacation status.
   /// </summary>
   public class EmployeeStatusOnVacation : EmployeeStatus
   {
      /// <summary>
      /// Gets or sets the return date from the holidays.
      /// </summary>
      public DateTime ReturnDate { get; set; }
   }
}
