/*
 * Codes for chat notices, most of them about attachments; GeneralError is the zero default.
 */
namespace TinyChat;

public enum ChatNoticeCode
{
    GeneralError,
    BinaryAttachment,
    AttachmentRejected,
    AttachmentsDisabled,
    AttachmentTooLarge,
    NoExtractableText,
    DocumentTruncated
}
