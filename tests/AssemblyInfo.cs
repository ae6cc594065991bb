// Les tests partagent les bases PostgreSQL et le stand-in de l'API : ils s'exécutent l'un après l'autre.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
