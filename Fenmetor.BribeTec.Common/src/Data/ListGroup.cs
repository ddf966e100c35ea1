/*
 * Observable collection with a fixed name and short name, suited to grouped list headers; IsEmpty
 * reads the inner item count.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System.Collections.ObjectModel;

    public class ListGroup<T> : ObservableCollection<T>
    {
        public ListGroup(string name, string shortName)
        {
            Name = name;
            ShortName = shortName;
        }

        public string Name { get; private set; }
        
        public string ShortName { get; private set; }

        public bool IsEmpty
        {
            get { return this.Items.Count == 0; }
        }
    }
}
