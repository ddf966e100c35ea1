/*
 * Read-only pair of a display name and an integer year value, both fixed at construction.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class NamedYear
    {
        public NamedYear(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public int Value { get; }
    }

}
