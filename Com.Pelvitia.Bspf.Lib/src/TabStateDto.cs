/*
 * Carries a tab's URL, ready state, content and whether that content changed.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib {
    public class TabStateDto {
        public string Url { get; set; }
        public ReadyState ReadyState { get; set; }
        public Content Content { get; set; }
        public bool IsContentChanged { get; set; }
    }
}
