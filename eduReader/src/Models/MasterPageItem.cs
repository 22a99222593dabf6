/*
 * Plain data: a title, an icon source string and a Type, with no behaviour of its own.
 */
using System;

namespace eduReader.Models
{
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
    }
}
