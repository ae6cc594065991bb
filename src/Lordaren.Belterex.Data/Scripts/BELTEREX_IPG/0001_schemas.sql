-- BELTEREX_IPG : le schéma des tables BELTEREX.
CREATE SCHEMA belterex;
