using System;
using FendeVio.Modules.Main.UI.Notifications;
using FendeVio.UI.Common.Prism;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The in-swing door notice the editor shows with ShowDialog("InSwingDoorChangeNotificationView"):
/// it shows the count it is given, and its answer (false: review now) is what the editor reads.
/// </summary>
public class NotificationsTests
{
    [Fact]
    public void The_notice_shows_the_door_count_and_answers_review_with_false_and_remind_later_with_true()
    {
        var vm = new InSwingDoorChangeNotificationViewModel { WindowManager = Fake.Of<IWindowManager>(out var windows) };

        vm.OnNavigatedTo(new NavigationContext(null, new Uri("InSwingDoorChangeNotificationView", UriKind.Relative),
            new NavigationParameters { { "NumberOfInSwingDoors", 3 } }));
        vm.ReviewCommand.Execute();
        vm.RemindLaterCommand.Execute();

        Assert.Equal(3, vm.NumberOfInSwingDoors);
        Assert.Equal(new object?[] { false, true }, windows.Calls.FindAll(c => c.Name == "GoBack").ConvertAll(c => c.Args![0]));
    }
}
