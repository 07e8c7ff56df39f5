/*
 * Pairs one tab-split import line with the check number read from it, so ImportFile can group all
 * lines of a single check together.
 */
namespace NIS_Space
{
    public class CheckEntity
    {
        private string checkNo;
        private string[] fields;
        public string CheckNo
        {
            get { return checkNo; }
            set { checkNo = value; }
        }
        public string[] Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        public CheckEntity(string checkNo, string[] fields)
        {
            this.checkNo = checkNo;
            this.fields = fields;
        }


    }
}
