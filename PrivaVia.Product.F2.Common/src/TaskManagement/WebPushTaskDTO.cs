/*
 * A web push task transfer object that adds nothing to ActionTaskBaseDTO.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class WebPushTaskDTO : ActionTaskBaseDTO
{

}
