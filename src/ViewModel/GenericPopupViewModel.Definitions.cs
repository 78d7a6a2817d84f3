/*
 * Definitions for generic lookup popups: the record kinds, and structs describing a list's header,
 * source paths, filter, display and value paths, and columns.
 */
using System;

using SOLVOVIO.Model;

using SdoEng;

namespace SOLVOVIO.ViewModel
{
    public enum GenericPopupTypes
    {
        SdoNominalCode,
        SdoTaxCode,
        SdoCurrency,
        SdoDepartment,
        SdoCustomer,
        SdoBank,
        SdoStock,
        SdoProject,
        SdoCourier
    }

    /// <summary>
    /// A column definition pairs its header text with a binding column name.
    /// </summary>
    public struct GenericPopupColumnDef
    {
        public String Header;
        public String BindingCol;
    }

    public struct GenericPopupListDef
    {
        public GenericPopupTypes PopupType;
        public String Header;
        public String ListRecordType;
        public String ListSourcePropertyPath;
        public String FilterPropertyPath;
        public String DisplayMemberPath;
        public String SelectedValuePath;
        public GenericPopupColumnDef[] Columns;
    }
}
