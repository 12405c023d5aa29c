/*
 * Builds the fixed catalogue of twelve avatars, Ids 0 to 11, each paired with a HandController
 * value, and derives every preview image path from its Id. Each call creates new objects, so a
 * caller such as the avatar picker can rewrite ImagePath without affecting other callers.
 */
using System.Collections.Generic;

namespace Launcher.Models
{
    public class AvatarOption
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ImagePath { get; set; }
        public HandController CollaboHand { get; set; }
    }

    public static class AvatarData
    {
        public static List<AvatarOption> GetAvatars()
        {
            // Ids equal list positions, so an Id can also serve as an index into this list.
            var avatars = new List<AvatarOption>()
            {
                new AvatarOption() { Id = 0 , Name = "Female-1", CollaboHand = HandController.White },
                new AvatarOption() { Id = 1 , Name = "Female-2", CollaboHand = HandController.Black },
                new AvatarOption() { Id = 2 , Name = "Female-3", CollaboHand = HandController.White },
                new AvatarOption() { Id = 3 , Name = "Female-4", CollaboHand = HandController.White },
                new AvatarOption() { Id = 4 , Name = "Female-5", CollaboHand = HandController.Black },
                new AvatarOption() { Id = 5 , Name = "Female-6", CollaboHand = HandController.White },
                new AvatarOption() { Id = 6 , Name = "Male-1", CollaboHand = HandController.White },
                new AvatarOption() { Id = 7 , Name = "Male-2", CollaboHand = HandController.Black },
                new AvatarOption() { Id = 8 , Name = "Male-3", CollaboHand = HandController.White },
                new AvatarOption() { Id = 9 , Name = "Male-4", CollaboHand = HandController.White },
                new AvatarOption() { Id = 10, Name = "Male-5", CollaboHand = HandController.Black },
                new AvatarOption() { Id = 11 , Name = "Male-6", CollaboHand = HandController.White },
            };

            foreach (var avatar in avatars)
            {
                // The path is relative and keyed on Id, so Id 7 maps to
                // .../Avatars/avatar7/preview.png; the picker resolves it against the base
                // directory.
                avatar.ImagePath = $"../Client/resources/generic/Avatars/avatar{avatar.Id}/preview.png";
            }

            return avatars;
        }
    }
}
