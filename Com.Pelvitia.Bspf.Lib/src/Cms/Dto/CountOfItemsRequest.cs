/*
 * Carries the folder or content id and scope for an item count, plus a flag for counting files in
 * a listing.
 */
namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
{
    public class CountOfItemsRequest
    {
        public string FolderId { get; set; }
        public string ContentId { get; set; }
        public string Scope { get; set; }
        /// <summary>
        /// フォルダ内一覧取得のレスポンスに含めるファイルの表示件数をカウントする
        /// </summary>
        public bool IsListIncluded { get; set; }
    }
}
