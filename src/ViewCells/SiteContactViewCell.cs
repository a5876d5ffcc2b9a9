using Haulier.Database.Models;

namespace Haulier.ViewCells;

/// <summary>
/// Item template for a site contact: the name, then the telephone and mobile numbers.
/// </summary>
public class SiteContactViewCell : DataTemplate
{
    public SiteContactViewCell()
        : base(() =>
        {
            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, nameof(SiteContact.Name));

            var telephone = new Label();
            telephone.SetBinding(Label.TextProperty, nameof(SiteContact.Telephone));

            var mobile = new Label();
            mobile.SetBinding(Label.TextProperty, nameof(SiteContact.Mobile));

            return new ViewCell { View = new VerticalStackLayout { Children = { name, telephone, mobile } } };
        })
    {
    }
}
