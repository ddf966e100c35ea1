/*
 * Kinds of UI input field, numbered implicitly from 0 to 4.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum UIFieldTypes
    {
        DatePicker,
        Dropdown,
        FileUpload,
        TextArea,
        TextInput
    }
}
