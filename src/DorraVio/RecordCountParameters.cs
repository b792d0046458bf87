/*
 * Carries a field name, a count operator and a comparator as plain strings, with nothing here
 * checking their values.
 */
namespace DorraVio
{
    public class RecordCountParameters
    {
	    private string fieldName;
        private string countOperator;
        private string comparator;

        public string FieldName { get => fieldName; set => fieldName = value; }
           
        public string CountOperator { get => countOperator; set => countOperator = value; }
        public string Comparator { get => comparator; set => comparator = value; }
    }
}
