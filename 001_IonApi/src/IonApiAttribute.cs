/*
 * Holds one named attribute of a component: its value, allowed values with their separator, unit,
 * and two flags, where FromServer starts true and Changed starts false.
 */
namespace IonApi
{
    public class IonApiAttribute
    {
        public string ComponentName { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string PossibleVals { get; set; }

        public string PossibleValSeparator { get; set; }

        public string MeasuringUnit { get; set; }

        public bool FromServer { get; set; } = true;

        public bool Changed { get; set;}

    }


}
