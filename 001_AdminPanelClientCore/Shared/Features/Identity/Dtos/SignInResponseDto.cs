/*
 * The access token that a sign-in or an account switch returns.
 */
namespace AdminPanel.Shared.Features.Identity.Dtos;

public class SignInResponseDto
{
    public string? AccessToken { get; set; }
}
