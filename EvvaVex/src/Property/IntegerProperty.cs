/*
 * Holds an int that must stay within an inclusive Minimum–Maximum range, and every write through
 * the Value setter checks it.
 */
namespace EvvaVex.Property
{
    public class IntegerProperty
    {
        #region Properties

        public int Minimum { get; set; }
        public int Maximum { get; set; }
        private int PropertyValue;
        public int Value
        {
            get
            {
               return PropertyValue;
            }
            set
            {
                // Both bounds are inclusive: with Minimum 1 and Maximum 10, setting 10 is stored,
                // but 11 throws and the old value stays.
                if (value >= Minimum && value <= Maximum)
                {
                    PropertyValue = value;
                }
                else
                {
                    throw new System.Exception("Property value being set does not meet minimum/maximum values conditions.");
                }
            }

        }

        #endregion

        #region Constructors

        public IntegerProperty(int propertyValue, int minimumValue, int maximumValue)
        {
            if (propertyValue >= minimumValue && propertyValue <= maximumValue)
            {
                // The bounds are assigned before Value because the setter checks against them;
                // while they still default to zero, any value but zero would throw.
                Minimum = minimumValue;
                Maximum = maximumValue;
                Value = propertyValue;
            }
            else
            {
                throw new System.Exception("Property value being set does not meet minimum/maximum values conditions.");
            }
        }

        #endregion

        public void SetMaximum(int maxValue)
        {
            // Changing a bound does not recheck the stored value; it only limits later writes.
            Maximum = maxValue;
        }

        public void SetMinimum(int minValue)
        {
            Minimum = minValue;
        }
        public void SetValue(int propertyValue)
        {
            Value = propertyValue;
        }
    }
}
