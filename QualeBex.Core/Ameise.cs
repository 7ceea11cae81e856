/*
 * Declares two enums: which data area an Ameise job targets, and whether an Ameise template
 * imports or exports.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using Telerik.Windows.Controls;
using System.Security.Cryptography;

namespace QualeBex.Core
{
    public enum AmeiseTarget
    {
        Artikel,
        Auftrag,
        Attribute,
        Merkmale,
        Kategorien
    }


    public enum AmeiseTemplateType
    {
        Import,
        Export
    }
}
