using System.Collections.Generic;

namespace LandeTra.Models {
    /// <summary>
    /// The mail being written; the mail program hands it to PrintScreenForm, which adds each grab.
    /// </summary>
    public class MailCard {
        public List<byte[]> ImageAttachments { get; } = new List<byte[]>();

        public void AddImageAttachment(byte[] image) {
            ImageAttachments.Add(image);
        }
    }
}
