namespace Fenmetor.BribeTec.Common.Data
{
   using System;
   using System.Globalization;
   using SQLite;

   /// <summary>
   /// The Holiday status for an employee.
   /// </summary>
   public class Holiday
   {
      /// <summary>
      /// Gets or sets the Id.
      /// </summary>
      [PrimaryKey]
      [AutoIncrement]
      public int Id { get; set; }

      /// <summary>
      /// Gets or sets the Name.
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      /// Gets or sets the date.
      /// </summary>
      public DateTime Date { get; set; }

      /// <summary>
      /// Gets or sets the schedule.
      /// </summary>
      public string Schedule { get; set; }

      /// <summary>
      /// Create a new Holiday from a DTO.
      /// </summary> 
      /// <param name="dto">DTO to convert.</param>
      /// <returns>Holiday.</returns>
      public static Holiday FromDto(PublicHolidaySchedule dto)
      {
         if (dto == null)
         {
            return null;
         }

         // Id is left at zero so SQLite assigns one on insert.
         return new Holiday
         {
            Name = dto.Description,
            Date = DateTime.Parse(dto.Date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal),
            Schedule = dto.Schedule,
         };
      }
   }
}
