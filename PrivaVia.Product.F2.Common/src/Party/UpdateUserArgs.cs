/*
 * Carries only the DocId and Name it inherits from UpdatePartyArgs.
 */
namespace PrivaVia.Product.F2.Common.Party;

public class UpdateUserArgs : UpdatePartyArgs;
