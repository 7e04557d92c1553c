namespace CyvaVel.WcfCommon.Entities
{
    /// <summary>
    /// The code tables stored in the int columns of the DTOs. Each table is a class of int
    /// constants, so the client can compare them with or without a cast.
    /// </summary>
    public static class ConstValue
    {
        /// <summary>
        /// Field type: CooItemPatternDTO.pTypeId, ItemValuePair.ptyeId, SearchCondition.pTypeId.
        /// 1-21 are the ids of StaticSource.getPatterns() and of the HTML builders.
        /// </summary>
        public static class PatternType
        {
            public const int CheckBox = 1;
            public const int MultiSelect = 2;        // status, single pick
            public const int Number = 3;
            public const int Decimal = 4;
            public const int SmallText = 5;
            public const int Date = 6;
            public const int HTML = 7;               // rich text
            public const int TextArea = 8;
            public const int Url = 9;
            public const int Attachments = 10;
            public const int Picture = 11;           // one attachment
            public const int NamePlus = 12;          // user
            public const int MultiSelectWord = 13;   // application status
            public const int Join = 14;
            public const int SystemStatus = 15;
            public const int Index = 16;             // item id
            public const int Tag = 17;
            public const int Inherit = 18;           // parent item
            public const int MultiUser = 19;         // several users
            public const int MultiStatus = 20;       // several statuses
            public const int PublicPermission = 21;  // public permission check box
            public const int JoinMulti = 22;
            public const int RelatedPage = 23;
            public const int DateTime = 24;
            public const int Time = 25;
            public const int Guid = 26;
            public const int Process = 27;
            public const int Location = 28;
            public const int Video = 29;
            public const int Email = 30;
            public const int Real = 31;
            public const int Byte = 32;
            public const int Operation = 33;
            public const int IntRange = 34;
            public const int LastModifier = 35;
            public const int Flash = 36;
            public const int CompoundText = 37;
            public const int PersonName = 38;
        }

        /// <summary>
        /// Page type: CooPageDTO.pageType; the ids of CooPageType.getPageTypes().
        /// </summary>
        public static class PageType
        {
            public const int Edit = 2;
            public const int StatusEdit = 3;
            public const int QuickCreate = 5;
            public const int QuickEdit = 6;
            public const int Export = 7;
            public const int Display = 8;
            public const int Workflow = 9;
            public const int ListWindow = 10;
            public const int CommonRequire = 11;     // the list's search page, child of a ListWindow page
            public const int ListSort = 12;
            public const int ListStatistics = 13;
            public const int List = 14;            // the list's column page, child of a ListWindow page
            public const int Create = 15;
            public const int Report = 16;
            public const int ReportSearch = 17;
            public const int ReportGroup = 18;
            public const int ComboCreate = 99;
            public const int ComboView = 101;
        }

        /// <summary>
        /// Search operation: SearchCondition.operation.
        /// </summary>
        public static class SearchOperation
        {
            public const int Equal = 1;
            public const int Greater = 2;
            public const int Less = 3;
            public const int Contains = 5;
            public const int Like = 6;
            public const int GreaterEqual = 7;
            public const int LessEqual = 8;
        }

        /// <summary>
        /// Column permission: the result of CacheDataService.checkColumnAuth.
        /// </summary>
        public static class ColumnAuth
        {
            public const int Invisible = 0;
            public const int ReadOnly = 1;
            public const int ReadWrite = 2;
        }
    }
}
