/*
 * Groups the current portal server, tenant and tenant-server setting with the list of available
 * portal servers.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
{
    public class SettingDto
    {
        public Server CurrentPortal { get; set; }
        public Tenant CurrentTenant { get; set; }
        public TenantServerSetting TenantSetting { get; set; }

        public IList<Server> Portals { get; set; }
    }
}
