/*
 * Maps a manage-inventory business-rule template onto seven string properties: a title, three
 * steps, a lock link, an inventory email and a form-button text. Each property is read from the
 * template entry whose key matches its own name.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata
{
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;

    public class BreManageInventoryMetadata : BreMetadataBase
    {
        public BreManageInventoryMetadata(BreTemplateDto dto)
            : base(dto)
        {
        }

        public BreStringProperty Title { get; set; }

        public BreStringProperty Step1 { get; set; }

        public BreStringProperty Step2 { get; set; }

        public BreStringProperty Step3 { get; set; }

        public BreStringProperty ELockIDLink { get; set; }

        public BreStringProperty GlobalInventoryEmail { get; set; }

        public BreStringProperty InventoryChangeRequestFormButton { get; set; }

        protected override void Init(BreTemplateDto dto)
        {
            // With a null template the base initialisation is skipped and all seven properties
            // stay null.
            if (dto == null)
                return;

            base.Init(dto);

            // The keys come from nameof, so renaming any of these properties also changes which
            // template entry it reads.
            Title = new BreStringProperty(dto.TryGetProperty(nameof(Title)));
            Step1 = new BreStringProperty(dto.TryGetProperty(nameof(Step1)));
            Step2 = new BreStringProperty(dto.TryGetProperty(nameof(Step2)));
            Step3 = new BreStringProperty(dto.TryGetProperty(nameof(Step3)));
            ELockIDLink = new BreStringProperty(dto.TryGetProperty(nameof(ELockIDLink)));
            GlobalInventoryEmail = new BreStringProperty(dto.TryGetProperty(nameof(GlobalInventoryEmail)));
            InventoryChangeRequestFormButton = new BreStringProperty(dto.TryGetProperty(nameof(InventoryChangeRequestFormButton)));
        }
    }
}
