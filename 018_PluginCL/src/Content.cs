/*
 * Serializable description of content types: a Content names a type and holds arrays of Header
 * definitions and HeaderRelationship rules. Each Header gives XPath expressions for locating a
 * value, plus hints for UI and data type. Each relationship ties a principle header to a dependent
 * one by key and XPath, with a comparison and a UI action. IPluginFactoryConfiguration exposes
 * these objects through its Contents array. All members are plain auto-properties with no
 * validation, so arrays and strings stay null until set.
 */
using System;

namespace PluginCL
{
    [Serializable]
    public class Content
    {
        public String ContentType { get; set; }
        public String Description { get; set; }
        /// <summary>
        /// Null unless assigned. Relationships refer to entries here only by their Key string, and
        /// nothing checks that a matching entry exists.
        /// </summary>
        public Header[] Headers { get; set; }
        public HeaderRelationship[] HeaderRelationships { get; set; }
    }
    [Serializable]
    public class Header
    {
        public String Key
        {
            get;
            set;
        }

        public String Name
        {
            get;
            set;
        }

        public String Description
        {
            get;
            set;
        }

        public String XPath
        {
            get;
            set;
        }

        public String TextXPath
        {
            get;
            set;
        }

        public String ValueXPath
        {
            get;
            set;
        }

        public String Data
        {
            get;
            set;
        }
        public String UIType
        {
            get;
            set;
        }
        public String DataType
        {
            get;
            set;
        }
        public String UIPosition { get; set; }
    }

    [Serializable]
    public class HeaderRelationship
    {

        public String Key
        {
            get;
            set;
        }
        public String PrincipleKey
        {
            get;
            set;
        }
        public String PrincipleXPath
        {
            get;
            set;
        }

        public String DependentKey
        {
            get;
            set;
        }
        public String DependentXPath
        {
            get;
            set;
        }

        public String CompareType
        {
            get;
            set;
        }

        public String DataType
        {
            get;
            set;
        }

        public String UIAction
        {
            get;
            set;
        }

        public String Data
        {
            get;
            set;
        }


    }
}
