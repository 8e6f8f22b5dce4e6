/*
 * Extends the task type with part ids and card property names, and declares plain holders for task
 * specs, status and parts. part_idsstr is a string view of part_ids: setting it parses into the
 * array, and getting it rebuilds the string from the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraroZo.Https
{
    /// <summary>
    /// Файл с расширеными структурами данных http-обменов
    /// </summary>
    public class DataTaskTypeEx : DataTaskType
    {
        public int[] part_ids { get; set; }

        public string[] cardprop_names { get; set; }

        /// <summary>
        /// Setting "3 1  7" splits on single spaces into "3", "1", "", "7", skips the empty token
        /// and stores [3, 1, 7]. Null or empty input sets part_ids to null, and a non-numeric token
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public string part_idsstr
        {
            set
            {
                string[] part_idsArr = null;
                if (string.IsNullOrEmpty(value) == false)
                {
                    part_idsArr = value.Split(' ');
                    if (part_idsArr != null && part_idsArr.Length > 0)
                    {
                        List<int> ids = new List<int>();
                        foreach (string p in part_idsArr)
                        {
                            if (!string.IsNullOrEmpty(p))
                                ids.Add(Convert.ToInt32(p));
                        }

                        part_ids = ids.ToArray();
                        return;
                    }
                    else
                        part_ids = null;
                }
                else
                    part_ids = null;
            }

            // Each id is padded with a space on both sides, so [3, 7] gives " 3  7 ". The setter
            // skips the resulting empty tokens, so a round trip restores the array, and null or
            // empty part_ids give an empty string.
            get
            {
                string result = string.Empty;
                if (part_ids != null && part_ids.Length > 0)
                {
                    foreach (int p in part_ids)
                        result += string.Format(" {0} ", p);
                }

                return result;
            }
        }

        public bool IsLoadDataBefore
        {
            // False for null or empty part_ids, and true only when part id 1 is present.
            get { return (part_ids != null) && (part_ids.Length > 0) && (part_ids.Contains(1)); }
        }
    }
    public class DataTaskSpec
    {
        public BraroZo.Https.DataCardSpec[] spec { get; set; }
        public System.Nullable<int> last_spec_id { get; set; }
        public System.Nullable<int> total_items { get; set; }
    }

    public class DataTaskSpecEx
    {
        public DataCard[] spec { get; set; }
    }

    public class TaskState
    {
        public int status { get; set; }
    }

    public class TaskStateEx
    {
        public int status { get; set; }
        public string endtime { get; set; }
    }

    public class DataTaskPart
    {
        public int part_id { get; set; }
        public string title { get; set; }
        public string comment { get; set; }
    }
}
