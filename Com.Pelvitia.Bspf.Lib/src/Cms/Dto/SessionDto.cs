/*
 * Holds a login session: the access token with its expiry time, the credentials, the user, and two
 * tag lists, one individual and one common.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
{
    /// <since>PRTB6</since>
    public class SessionDto
    {
        public string AccessToken { get; set; }

        public DateTime ExpiredAt { get; set; }

        public string Credentials { get; set; }

        public User User { get; set; }

        public IList<Tag> TagsIndividual { get; set; }

        public IList<Tag> TagsCommon { get; set; }
    }
}
