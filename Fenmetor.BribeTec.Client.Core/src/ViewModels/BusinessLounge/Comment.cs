using System;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge
{
    /// <summary>
    /// A note shown in the comments tab of a business lounge visit (account care or preference).
    /// </summary>
    public class Comment
    {
        public string Description { get; set; }

        public DateTime Date { get; set; }

        public CommentType CommentType { get; set; }

        /// <summary>
        /// The heading of the comment card: the kind of note it is.
        /// </summary>
        public string DisplayUser => Fenmetor.BribeTec.Client.Helpers.Translator.Instance?.Translate(CommentType.ToString()) ?? CommentType.ToString();
    }
}
