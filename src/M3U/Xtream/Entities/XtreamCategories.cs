/*
 * XtreamCategories wraps a live list of XtreamCategory records. Each record pairs an int category
 * id and an int parent id with a name. These ids are ints, unlike the string ids of MagCategory.
 */
using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamCategories
    {
        public XtreamCategories()
        {
        }

        public List<XtreamCategory> live { get; set; }
    }

    public class XtreamCategory
    {
        public XtreamCategory()
        {
        }

        public int category_id { get; set; }
        public string category_name { get; set; }
        public int parent_id { get; set; }
    }
}
