namespace PAConfigData.Enums
{
    /// <summary>
    /// Enum for the ZapMessage type.
    /// </summary>
    public enum ZapMessage
    {
        /// <summary>
        /// Unknown is the first member and so has the value 0, which makes it the default of an
        /// uninitialised field.
        /// </summary>
        Unknown,
        /// <summary>
        /// Request message type
        /// </summary>
        Request,

        /// <summary>
        /// Reply message type
        /// </summary>
        Reply,

        /// <summary>
        /// Notify message type
        /// </summary>
        Notify
    }

    /// <summary>
    /// Sets the encoding of the ZapFrame payload
    /// </summary>
    /// <remarks>In most situations this is set automatically</remarks>
    public enum ZapFrameEncoding
    {
        /// <summary>
        /// As in ZapMessage, Unknown comes first and is the default value.
        /// </summary>
        Unknown,
        Sox,
        Xml,
        Lua,
        Json
    }

    public enum RpcOperation
    {
        Unknown,
        Get,
        Subscribe,
        Edit
    }

    /// <summary>
    /// Enum for the ZabEditOperator for editing data on the server
    /// </summary>
    public enum RpcEditOperator
    {
        /// <summary>
        /// The members are in the same order as ZapOperation, so both enums share the same numeric
        /// values.
        /// </summary>
        Unknown,
        Add,
        Create,
        Replace,
        Put,
        Patch,
        Delete
    }

    /// <summary>
    /// Enum for the ZapOperation for editing data on the server
    /// </summary>
    public enum ZapOperation
    {
        /// <summary>
        /// Unknown is 0 and comes before Add, so an unset operation never matches a real edit.
        /// </summary>
        Unknown,
        Add,
        Create,
        Replace,
        Put,
        Patch,
        Delete,
        AddSiblingInto,
        ReplaceAtData,
        SetData,
        NullData,

        // The operations the WPF part names
        Set,
        Append,
        Insert,
        Post,
        Update,
        Modify,
        EditComplex,
        AddNodeItem,
        ReplaceSpecific,
        REPLACE_CONFIG,
        MERGE_CONFIG,
        EDIT,
        ZAP_EDIT_xPATHOP_MERGE,
        ZAP_EDIT_xPATHOP_COPYMERGE,
        ZAP_EDIT_xPATHOP_OFFSET,
        run
    }

    /// <summary>
    /// The Server type for a specific DropDownList (zap_get_list)
    /// </summary>
    public enum ZapServerType
    {
        /// <summary>
        /// Use the "system_A" type for local drop-down lists.
        /// </summary>
        system_A,

        /// <summary>
        /// Use the "system_B" type for local drop-down lists.
        /// </summary>
        system_B,

        /// <summary>
        /// Use the "system_A_and_B" type for local drop-down lists.
        /// </summary>
        system_A_and_B,

        /// <summary>
        /// Use the "local" type for all other drop-down lists retrieved from the local controller database.
        /// </summary>
        local
    }
}
