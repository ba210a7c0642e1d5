/*
 * Groups enumerations for import kinds, credit and gift card processor kinds, password form,
 * security loading source and executing application inside one class, so callers write
 * Enums.PasswordType and so on.
 */
namespace Common.Data
{
    public class Enums
    {
        public enum AdpcImportType
        {
            All = 0,
            CardAndCheck = 1,
            XGift = 2
        }

        public enum CreditCardProcessorType
        {
            Multiple = -2,
            Unknown = -1,
            /// <summary>
            /// After Unknown at -1 the implicit values resume at 0, so Gpn is 0, Concord is 1 and
            /// VelraLio is 6.
            /// </summary>
            Gpn,
            Concord,
            Datamark,
            Cam,
            TransFirst,
            XWeb,
            VelraLio
        }

        public enum GiftCardProcessorType
        {
            DataMark,
            GcConcord,
            XGift,
            GcNone
        }

        public enum PasswordType
        {
            ClearText,
            Hash
        }

        public enum SecurityLoadingType
        {
            Local,
            Provided,
            Remote,

        }

        public enum VelraLioExecutingApplication
        {
            VelraLioClient,
            VelraLioServer, 
            VelraLioRemote, 
            VelraLioClientCom,
            VelraLioServerCom,
            Unknown
        }
    }
}
