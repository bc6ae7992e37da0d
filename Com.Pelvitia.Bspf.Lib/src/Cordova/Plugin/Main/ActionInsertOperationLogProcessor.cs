/*
 * Implements the synchronous "insertOperationLog" action. Execute parses the JSON argument into
 * InsertOperationLogArgs, runs Validate and copies the fields into an OperationLog entity. It then
 * adds context information, defaults a missing operation code, registers the entity through the
 * context's OperationLogManager and returns the log's Id. The nested argument class maps the web
 * layer's JSON keys and converts the target type code into a content or folder UUID.
 */
using System.Runtime.Serialization;

using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    /// Returns its result directly from Execute, since IsAsync is false.
    /// </summary>
    public class ActionInsertOperationLogProcessor : AbsActionProcessor {
        #region Protocol

        public override string Name {
            get { return "insertOperationLog"; }
        }

        public override bool IsAsync {
            get { return false; }
        }

        /// <summary>
        /// Control flow is parse, validate (any non-null response returns early), build entity,
        /// apply context, default the operation, register, reply. The reply carries ope.Id as read
        /// after Register.
        /// </summary>
        public override IActionResponse Execute(string callbackId, string args) {
            BasicActionArgument<InsertOperationLogArgs> bArd = PluginUtil.ParseCommandOption<InsertOperationLogArgs>(args);

            // Validate
            {
                IActionResponse ret = Validate(bArd);
                if(ret != null) {
                    return ret;
                }
            }

            InsertOperationLogArgs ard = bArd.Argument;
            // Null unless targetType names a content or a folder; see GetUuid.
            string uuid = ard.GetUuid();

            OperationLog ope = new OperationLog {
                LogMessage = ard.LogMessage,
                LogCode = ard.LogCode,
                OperationCode = ard.OperationCode,
                TargetTypeAsContentType = ard.TargetTypeAsOperationTargetType,
                ContentCode = ard.ContentCode,
                ContentIdInCms = ard.ContentIdInCms,
                ContentName = ard.ContentName,
                ContentUuid = uuid,
                HierarchyPath = ard.HierarchyPath
            };
            // Arrange fields.
            LogEntityUtil.ApplyContextInfoTo(ope, this.Context);

            // Checked after ApplyContextInfoTo. When the caller omitted "operation" and the code
            // is still null at this point, the log is recorded as UserOperationType.ContentShow.
            if(ope.OperationCode == null) {
                ope.OperationCodeAsUserOperationType = UserOperationType.ContentShow;
            }

            IOperationLogManager manager = Context.PersistenceManager.OperationLogManager;
            manager.Register(ope);

            return new BasicActionResponse<int>(bArd){Result = ope.Id};
        }

        /// <summary>
        /// A non-null return value is sent back as the action's response and stops Execute before
        /// anything is written.
        /// </summary>
        private IActionResponse Validate(BasicActionArgument<InsertOperationLogArgs> aa) {
            return null;
        }

        #endregion

        #region Container of argument

        /// <summary>
        /// Deserialization target for the action's JSON argument. For example
        /// {"message":"m","targetType":t,"targetId":"42"} fills LogMessage "m", TargetType t and
        /// ContentIdInCms "42".
        /// </summary>
        [DataContract]
        internal class InsertOperationLogArgs {
            [DataMember(Name = "message")] public string LogMessage { get; set; }

            [DataMember(Name = "logCode")] public string LogCode { get; set; }

            #region Content ================================

            [DataMember(Name = "targetType")]
            public string TargetType { get; set; }

            /// <summary>
            /// Converts through OperationTargetType.CodeOf. The setter writes the code back, and
            /// assigning null clears TargetType.
            /// </summary>
            public OperationTargetType TargetTypeAsOperationTargetType {
                get { return OperationTargetType.CodeOf(TargetType); }
                set { TargetType = (value == null) ? null : value.Code; }
            }

            [DataMember(Name = "operation")]
            public string OperationCode { get; set; }

            /// <summary>
            /// Same code/enum bridge as TargetTypeAsOperationTargetType, over OperationCode and
            /// UserOperationType.
            /// </summary>
            public UserOperationType OperationCodeAsUserOperationType {
                get { return UserOperationType.CodeOf(OperationCode); }
                set { OperationCode = (value == null) ? null : value.Code; }
            }

            [DataMember(Name = "targetId")]
            public string ContentIdInCms { get; set; }

            [DataMember(Name = "targetName")]
            public string ContentName { get; set; }

            [DataMember(Name = "targetCode")]
            public string ContentCode { get; set; }

            [DataMember(Name = "targetPath")]
            public string HierarchyPath { get; set; }

            #endregion =====================================

            /// <summary>
            /// Resolves the JSON "targetId" into a UUID by target kind. A content type goes through
            /// ContentUtil.GetUuidOfContent and a folder type through GetUuidOfFolder. An
            /// unresolvable type or any other kind yields null.
            /// </summary>
            internal string GetUuid() {
                OperationTargetType type = this.TargetTypeAsOperationTargetType;
                if(type == null) {
                    return null;
                }

                if(type.IsContent) {
                    return ContentUtil.GetUuidOfContent(ContentIdInCms);
                } else if(type.IsFolder) {
                    return ContentUtil.GetUuidOfFolder(ContentIdInCms);
                } else {
                    return null;
                }
            }
        }

        #endregion
    }
}
