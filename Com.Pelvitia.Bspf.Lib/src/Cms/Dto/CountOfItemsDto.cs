/*
 * Summarizes a set of CMS items as counts per group and a total storage size, built either from
 * in-memory lists or from a JSON response. Only the counts and the total carry DataMember names,
 * so data-contract serialization leaves out the item lists and RootContent. The JSON constructor
 * sorts each resource into Contents, Folders or Miscs and also keeps it in Resources, so
 * CountOfResource equals the sum of the other three counts.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
{
    [DataContract]
    public class CountOfItemsDto
    {
        /// <summary>
        /// Both lists are optional; a null list leaves its count at 0, and Miscs and Resources stay
        /// null with counts of 0. AmountTotal sums SizeForStorage over contents and folders, so two
        /// files of 100 and 50 and one folder of 0 give 150.
        /// </summary>
        public CountOfItemsDto(IList<Content> contents = null, IList<Content> folders = null)
        {
            this.Contents = contents;
            this.Folders = folders;
            var amount = 0L;
            if(contents != null)
            {
                this.CountOfContent = contents.Count;
                amount += contents.Sum((c) => { return c.SizeForStorage; });
            }
            if (folders != null)
            {
                this.CountOfFolder = folders.Count;
                amount += folders.Sum((c) => { return c.SizeForStorage; });
            }
            this.AmountTotal = amount;
        }

        public CountOfItemsDto(JObject json)
        {
            // A missing "total_size" gives 0; the total is taken from the response, not summed
            // from the items.
            this.AmountTotal = JsonUtil.OptLong(json, "total_size", 0);
            var rs = JsonUtil.OptArray(json, "resources", null);
            // The resource count sets the capacity of all four lists below. The lists are created
            // even when "resources" is absent, so their counts end at 0 rather than the lists
            // being null.
            var size = rs == null ? 0 : rs.Count;
            var selfJson = JsonUtil.OptObject(json, "self");
            if (selfJson != null)
            {
                this.RootContent = ContentUtil.CreateFromJson(selfJson);
            }
            // init
            this.Contents = new List<Content>(size);
            this.Folders = new List<Content>(size);
            this.Miscs = new List<Content>(size);
            this.Resources = new List<Content>(size);

            if(rs != null)
            {
                // fill group
                foreach(JToken r in rs)
                {
                    // Null entries are skipped and appear in no list.
                    if(r != null)
                    {
                        var contentJson = JsonUtil.OptObject(r);
                        var c = ContentUtil.CreateFromJson(contentJson);
                        Resources.Add(c);
                        ContentType t = c.ContentTypeAsContentType;
                        // Each item goes into exactly one of the three groups: content is checked
                        // first, then pure folder, and anything else falls to Miscs.
                        if(ContentType.IsContent(t))
                        {
                            Contents.Add(c);
                        }
                        else if(ContentType.IsFolderPure(t))
                        {
                            Folders.Add(c);
                        }
                        else
                        {
                            Miscs.Add(c);
                        }
                    }
                }
            }
            this.CountOfContent = Contents.Count;
            this.CountOfFolder = Folders.Count;
            this.CountOfMisc = Miscs.Count;
            this.CountOfResource = Resources.Count;
        }
        public Content RootContent { get; set; }
        [DataMember(Name = "countOfFolder")]
        public int CountOfFolder { get; set; }
        [DataMember(Name = "countOfContent")]
        public int CountOfContent { get; set; }
        [DataMember(Name = "countOfMisc")]
        public int CountOfMisc { get; set; }
        [DataMember(Name = "countOfResource")]
        public int CountOfResource { get; set; }
        [DataMember(Name = "amount")]
        public long AmountTotal { get; set; }
        public IList<Content> Contents { get; set; }
        public IList<Content> Folders { get; set; }
        public IList<Content> Miscs { get; set; }
        public IList<Content> Resources { get; set; }
    }
}
