/*
 * Wraps any object as a named choice with a description and a default flag. Only IsSelected raises
 * change notification, through the ObservableObject base, so later changes to the other properties
 * are not reported to bindings.
 */
namespace Fenmetor.BribeTec.Common.Data
{
	public class Option : ObservableObject
	{
        #region Constructors

		/// <summary>
		/// Leaves every property null or false, and IsDefault is false.
		/// </summary>
		public Option()
		{
		}

        public Option(object item, string name, string description, bool isDefault = false)
        {
            Name = name;
            Description = description;
            Item = item;
            IsDefault = isDefault;
        }

        #endregion Constructors

        #region Public Properties

        public object Item { set; get; }

        public string Name { set; get; }

        public string Description { get; set; }

        public bool IsDefault { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }

            set { SetProperty(ref _isSelected, value); }
        }

        #endregion Public Properties
    }
}
