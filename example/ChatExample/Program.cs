using Microsoft.Extensions.AI;
using TinyChat;
using TinyChat.Stubs;

namespace ChatExample;

/// <summary>
/// A form with a ChatControl talking to the model stand-in through function invocation, with a
/// plain tool, a skill tool and a tool that needs the user's approval.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        var chat = new ChatControl
        {
            Dock = DockStyle.Fill,
            ChatClient = new StandInChatClient().AsBuilder().UseFunctionInvocation().Build(),
            ChatOptions = new ChatOptions
            {
                Tools =
                [
                    AIFunctionFactory.Create((double a, double b) => a + b, "add", "Adds two numbers."),
                    AIFunctionFactory.Create((string skillName) => $"Skill {skillName} loaded.", "load_skill", "Loads a skill."),
                    new ApprovalRequiredAIFunction(AIFunctionFactory.Create((string text) => $"Reminder set: {text}", "set_reminder", "Sets a reminder.")),
                ],
            },
        };
        ((IChatInputAppearanceControl)chat.InputControl).PlaceholderText = "Type a message; Enter sends, Shift+Enter breaks the line";
        using var form = new Form { Text = "Chat example", ClientSize = new System.Drawing.Size(640, 560) };
        form.Controls.Add(chat);
        Application.Run(form);
    }
}
