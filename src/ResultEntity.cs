/*
 * Holds every split line that shares one check number, in file order; ImportFile builds one per
 * group and reads its header fields from the first line.
 */
using System.Collections.Generic;

namespace NIS_Space
{
    public class ResultEntity
    {
        private string checkNo;
        private List<string[]> fields;
        public string CheckNo
        {
            get { return checkNo; }
            set { checkNo = value; }
        }
        public List<string[]> Fields
        {
            get { return fields; }
            set {fields = value; }
        }

        public ResultEntity(string checkNo, List<string[]> fields)
        {
            this.checkNo = checkNo;
            this.fields = fields;
        }


    }
}
