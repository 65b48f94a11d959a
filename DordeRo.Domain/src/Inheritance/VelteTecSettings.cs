/*
 * Base for strategy settings whose ToString prints one "Name: value" line for every public
 * property of the runtime type; a null value prints as "Name: " with nothing after the colon.
 */
using System.Reflection;
using System.Text;


namespace DordeRo.Domain.Inheritance
{
    public abstract class VelteTecSettings
    {
        public override string ToString()
        {
            PropertyInfo[] myPropertyInfo = this.GetType().GetProperties();
            StringBuilder strOutput = new StringBuilder();
            foreach (var item in myPropertyInfo)
            {
                var val = item.GetValue(this);
                if (val != null)
                    strOutput.AppendLine(item.Name + ": " + (val != null ? val.ToString() : null));
                else strOutput.AppendLine(item.Name + ": " + (val != null ? val.ToString() : null));
            }
            return strOutput.ToString();
        }
    }
}
