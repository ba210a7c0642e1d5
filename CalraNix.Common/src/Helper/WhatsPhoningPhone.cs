namespace CalraNix.Common.Helper
{
    public enum WhatsPhoningPhone
    {
        /// <summary>
        /// Velralio Global
        /// </summary>
        VelraLioGlobal = 1,
        /// <summary>
        /// Velralio Concord
        /// </summary>
        VelraLioConcord = 2,
        /// <summary>
        /// Velralio XWeb
        /// </summary>
        VelraLioXWeb = 4,
        /// <summary>
        /// Velralio XGift
        /// </summary>
        VelraLioXGift = 5,
        /// <summary>
        /// Velralio mobile direct. Use with the header X-Instance
        /// </summary>
        VelraLioXGiftThroughXWeb = 7,
        XpressLinkCloud = 8,
        XpressLink2 = 9
    }
}
