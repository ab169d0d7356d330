create table users (
  user_name varchar(63) not null primary key,
  passwrd varchar(63) not null
);
