namespace AdminPanel.Client.Core.Infrastructure.Services;

// What the AutoInject generator makes for a class the container builds: a constructor that fills
// the [AutoInject] fields.
public partial class SnackBarService
{
    public SnackBarService(PubSubService pubSubService) => this.pubSubService = pubSubService;
}
